# Stand-in for the product's start script: the local service it starts is not in this source.
# Waiting stands for the service's start-up time, so the launcher's splash shows and then closes.
Start-Sleep -Seconds 4
