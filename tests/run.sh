#!/usr/bin/env bash
# Runs the built launcher under Mono on the current X display, one test a job.
# Needs the build (src/bin/Release/net48), pwsh and xdotool; see README.md.
set -u
here="$(cd "$(dirname "$0")/.." && pwd)"
exe="$here/src/bin/Release/net48/CanvasLauncher.exe"
tools="$HOME/.dotnet/tools"
passed=0 failed=0
tmp="$(mktemp -d)"
trap 'rm -rf "$tmp"' EXIT

check() # $1: name, $2: empty when it passed, else what went wrong
{
    if [ -z "$2" ]; then passed=$((passed + 1)); echo "ok   $1"
    else failed=$((failed + 1)); echo "FAIL $1: $2"; fi
}

# Polls a command for up to 20 s instead of sleeping a fixed time.
wait_for()
{
    for _ in $(seq 200); do eval "$1" >/dev/null 2>&1 && return 0; sleep 0.1; done
    return 1
}

# Copies the exe into a new folder whose path has a space, with the script $2 if given.
install_to()
{
    mkdir -p "$1"
    cp "$exe" "$1/"
    if [ -n "${2-}" ]; then mkdir -p "$1/scripts"; printf '%s\n' "$2" > "$1/scripts/start-commercial-canvas.ps1"; fi
}

# Starts the launcher from $tmp/elsewhere with PATH $2, leaving its pid in $pid.
launch()
{
    mkdir -p "$tmp/elsewhere"
    (cd "$tmp/elsewhere" && PATH="$2" exec mono "$1/CanvasLauncher.exe") & pid=$!
}

# Waits up to 20 s for the launcher to end and checks its exit code; sets err to $1 (unless
# already set) when it is still running.
await_exit()
{
    wait_for '! kill -0 $pid' || { err="${err:-$1}"; kill "$pid" 2>/dev/null; }
    wait "$pid" || err="${err:-exit code $?}"
}

# The error dialog appears (xwininfo, as xdotool cannot match its UTF-8 title); Return on it
# ends the launcher with 0. Sets err when that fails.
dismiss_dialog()
{
    local win
    err=""
    wait_for 'win=$(xwininfo -root -tree | awk "/\"Canvas 无线画布\"/ { print \$1; exit }"); [ -n "$win" ] && xwininfo -id "$win" | grep -q IsViewable' || { err="no dialog"; kill "$pid" 2>/dev/null; return; }
    xdotool windowfocus --sync "$win" key Return
    await_exit "still running after Return"
}

# a. start with splash
dir="$tmp/with space/a"
install_to "$dir" '(Get-Location).Path | Set-Content -NoNewline ../cwd.txt; Start-Sleep -Seconds 3; "" | Set-Content ../done.txt'
launch "$dir" "$here/stubs:$tools:$PATH"
err=""
wait_for 'xwininfo -root -tree | grep -q " 520x286+"' || err="no 520x286 splash"
[ -z "$err" ] && [ -e "$tmp/with space/done.txt" ] && err="splash only after the script ended"
await_exit "still running after the script"
[ -z "$err" ] && [ ! -e "$tmp/with space/done.txt" ] && err="exited before the script ended"
[ -z "$err" ] && [ "$(cat "$tmp/with space/cwd.txt" 2>/dev/null)" != "$dir" ] && err="working directory not the exe's folder"
check "start with splash" "$err"

# b. missing script
dir="$tmp/with space/b"
install_to "$dir"
launch "$dir" "$here/stubs:$tools:$PATH"
dismiss_dialog
check "missing script" "$err"

# c. start failure: powershell.exe is not on PATH
dir="$tmp/with space/c"
install_to "$dir" '"" | Set-Content ../ran.txt'
launch "$dir" "$tools:$PATH"
dismiss_dialog
[ -z "$err" ] && [ -e "$tmp/with space/ran.txt" ] && err="the script ran"
check "start failure" "$err"

echo "$passed passed, $failed failed"
[ "$failed" -eq 0 ]
