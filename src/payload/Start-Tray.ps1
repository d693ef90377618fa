# The connector tray: checks that the data folder recorded at install takes files (the queue is
# written there), then shows an icon in the notification area until Exit is chosen. -SelfTest
# stops after the check and shows nothing.
param([switch]$SelfTest)
$ErrorActionPreference = 'Stop'

$data = Get-Content -Path (Join-Path $PSScriptRoot 'data-directory.txt') -TotalCount 1
$probe = Join-Path $data 'write-probe.tmp'
Set-Content -Path $probe -Value 'probe'
Remove-Item -Path $probe
if ($SelfTest) { exit 0 }

Add-Type -AssemblyName System.Windows.Forms, System.Drawing
$icon = New-Object System.Windows.Forms.NotifyIcon
$icon.Icon = [System.Drawing.SystemIcons]::Application
$icon.Text = 'Connector'
$icon.ContextMenuStrip = New-Object System.Windows.Forms.ContextMenuStrip
$icon.ContextMenuStrip.Items.Add('Exit', $null, { [System.Windows.Forms.Application]::Exit() }) | Out-Null
$icon.Visible = $true
try { [System.Windows.Forms.Application]::Run() }
finally { $icon.Dispose() }
