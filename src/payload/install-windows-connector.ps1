# Installs the connector tray for this Windows user: copies Start-Tray.ps1 into the install folder,
# records the data folder beside it and, with -StartAtSignIn, starts the tray at sign-in. The data
# folder holds the settings and queued clockings, so nothing in it is deleted or overwritten.
param([string]$InstallDirectory, [string]$DataDirectory, [switch]$StartAtSignIn)
$ErrorActionPreference = 'Stop'

# 'Create' makes .NET return the folder even before it exists.
$local = [Environment]::GetFolderPath('LocalApplicationData', 'Create')
if (-not $InstallDirectory) { $InstallDirectory = Join-Path $local 'Programs\Connector' }
if (-not $DataDirectory) { $DataDirectory = Join-Path $local 'Connector' }

$InstallDirectory = (New-Item -ItemType Directory -Force -Path $InstallDirectory).FullName
$DataDirectory = (New-Item -ItemType Directory -Force -Path $DataDirectory).FullName
Copy-Item -Force -Path (Join-Path $PSScriptRoot 'Start-Tray.ps1') -Destination $InstallDirectory
Set-Content -Path (Join-Path $InstallDirectory 'data-directory.txt') -Value $DataDirectory

if ($StartAtSignIn) {
    $startup = Join-Path ([Environment]::GetFolderPath('ApplicationData', 'Create')) 'Microsoft\Windows\Start Menu\Programs\Startup'
    New-Item -ItemType Directory -Force -Path $startup | Out-Null
    $tray = Join-Path $InstallDirectory 'Start-Tray.ps1'
    Set-Content -Path (Join-Path $startup 'Connector.cmd') -Value "@start `"`" powershell.exe -NoProfile -ExecutionPolicy Bypass -WindowStyle Hidden -File `"$tray`""
}
