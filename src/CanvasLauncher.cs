/*
 * Starts a PowerShell script from the executable's folder with no window, and if it is still
 * running after 700 ms, shows a borderless animated splash until it exits. Main checks that the
 * script exists, starts powershell.exe and passes the Process to SplashForm. The form's timer
 * polls HasExited and closes the form, which ends Application.Run and disposes the process. Any
 * exception while starting or running is shown in a message box.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.IO;
using System.Windows.Forms;

internal sealed class SplashForm : Form
{
    /// <summary>
    /// The launched process. The form only reads HasExited, because Main's using block owns and
    /// disposes it.
    /// </summary>
    private readonly Process process;
    private readonly Timer timer;
    /// <summary>
    /// Horizontal offset of the progress band, kept by Tick in the range 0 to under 520.
    /// </summary>
    private float sweep;
    public SplashForm(Process runningProcess)
    {
        process = runningProcess;
        FormBorderStyle = FormBorderStyle.None;
        StartPosition = FormStartPosition.CenterScreen;
        ShowInTaskbar = false;
        DoubleBuffered = true;
        BackColor = Color.FromArgb(12, 14, 22);
        ClientSize = new Size(520, 286);
        // About 31 ticks per second, and each tick either closes the form or advances the
        // animation.
        timer = new Timer { Interval = 32 };
        timer.Tick += Tick;
        timer.Start();
    }
    private void Tick(object sender, EventArgs e)
    {
        if (process.HasExited)
        {
            // Closing the form given to Application.Run ends the message loop, so Main can return.
            Close();
            return;
        }
        // Adds 5 px per tick and wraps at 520, the client width, so 515 becomes 0 and one pass
        // takes 104 ticks, about 3.3 s.
        sweep = (sweep + 5f) % 520f;
        Invalidate();
    }
    protected override void OnPaint(PaintEventArgs e)
    {
        base.OnPaint(e);
        Graphics g = e.Graphics;
        g.SmoothingMode = SmoothingMode.AntiAlias;
        using (LinearGradientBrush background = new LinearGradientBrush(ClientRectangle, Color.FromArgb(18, 21, 34), Color.FromArgb(7, 9, 15), 35f))
            g.FillRectangle(background, ClientRectangle);
        using (Pen border = new Pen(Color.FromArgb(62, 69, 94), 1f))
            g.DrawRectangle(border, 0, 0, ClientSize.Width - 1, ClientSize.Height - 1);

        float cx = 62f, cy = 66f;
        // Draws three overlapping ellipses, each shifted 9 px right and 4 px up from the one
        // before.
        for (int i = 0; i < 3; i++)
        {
            using (SolidBrush wave = new SolidBrush(i == 0 ? Color.FromArgb(255, 84, 168) : i == 1 ? Color.FromArgb(116, 94, 255) : Color.FromArgb(72, 221, 194)))
                g.FillEllipse(wave, cx - 25 + i * 9, cy - 9 - i * 4, 48, 24);
        }
        using (Font titleFont = new Font("Segoe UI Semibold", 17f, FontStyle.Bold))
        using (SolidBrush titleBrush = new SolidBrush(Color.FromArgb(246, 247, 251)))
            g.DrawString("INFINITE CANVAS", titleFont, titleBrush, 112, 48);
        using (Font eyebrow = new Font("Segoe UI", 9f))
        using (SolidBrush eyebrowBrush = new SolidBrush(Color.FromArgb(147, 154, 177)))
            g.DrawString("AI VIDEO STUDIO  ·  SECURE WORKSPACE", eyebrow, eyebrowBrush, 114, 78);
        using (Font loadingTitle = new Font("Microsoft YaHei UI", 12f, FontStyle.Bold))
        using (SolidBrush loadingTitleBrush = new SolidBrush(Color.FromArgb(232, 235, 243)))
            g.DrawString("正在启动工作空间", loadingTitle, loadingTitleBrush, 42, 137);
        using (Font loadingText = new Font("Microsoft YaHei UI", 9f))
        using (SolidBrush loadingTextBrush = new SolidBrush(Color.FromArgb(137, 145, 169)))
            g.DrawString("正在准备本地服务与安全连接，请稍候…", loadingText, loadingTextBrush, 43, 168);

        Rectangle track = new Rectangle(43, 211, 434, 4);
        using (SolidBrush trackBrush = new SolidBrush(Color.FromArgb(39, 44, 62)))
            g.FillRectangle(trackBrush, track);
        // The band starts 130 px left of sweep and is 180 px wide. At sweep 0 it spans -130 to 50,
        // so only x 43 to 50 shows once it is clipped to the track.
        Rectangle band = new Rectangle((int)sweep - 130, track.Top, 180, track.Height);
        using (LinearGradientBrush bar = new LinearGradientBrush(band, Color.FromArgb(101, 85, 239), Color.FromArgb(80, 215, 205), 0f))
            g.FillRectangle(bar, Rectangle.Intersect(band, track));
        using (Font bottom = new Font("Segoe UI", 8.5f))
        using (SolidBrush bottomBrush = new SolidBrush(Color.FromArgb(102, 110, 134)))
        {
            g.DrawString("LOCAL SERVICE  •  INITIALIZING", bottom, bottomBrush, 43, 234);
            g.DrawString("INFINITE CANVAS", bottom, bottomBrush, 388, 234);
        }
    }
}

internal static class CanvasLauncher
{
    [STAThread]
    private static void Main()
    {
        string root = AppDomain.CurrentDomain.BaseDirectory;
        // The path is built from the executable's folder, not from the current directory.
        string script = Path.Combine(root, "scripts", "start-commercial-canvas.ps1");
        if (!File.Exists(script))
        {
            MessageBox.Show("启动文件不完整，请重新解压安装包。", "Canvas 无线画布", MessageBoxButtons.OK, MessageBoxIcon.Error);
            return;
        }
        try
        {
            // Quoting the path keeps a folder name with spaces as one argument.
            ProcessStartInfo info = new ProcessStartInfo("powershell.exe", "-NoProfile -NonInteractive -ExecutionPolicy Bypass -File \"" + script + "\"");
            info.WorkingDirectory = root;
            info.UseShellExecute = false;
            info.CreateNoWindow = true;
            info.WindowStyle = ProcessWindowStyle.Hidden;
            using (Process process = Process.Start(info))
            {
                if (process == null)
                    throw new InvalidOperationException("无法创建启动进程");
                // If the script ends within 700 ms, no splash is shown.
                if (process.WaitForExit(700))
                    return;
                Application.EnableVisualStyles();
                Application.SetCompatibleTextRenderingDefault(false);
                // Blocks until SplashForm closes, which happens only after the process has exited.
                Application.Run(new SplashForm(process));
            }
        }
        catch (Exception ex)
        {
            MessageBox.Show("启动失败：" + ex.Message, "Canvas 无线画布", MessageBoxButtons.OK, MessageBoxIcon.Error);
        }
    }
}
