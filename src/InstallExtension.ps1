# Install helper: starts Edge or Chrome with the unpacked extension in -ExtensionPath loaded.
# -Browser Auto takes the browser whose main window is -BrowserWindowHandle, and exits 1 when none is.
param(
    [string]$ExtensionPath,
    [ValidateSet('Auto', 'Edge', 'Chrome')][string]$Browser = 'Auto',
    [long]$BrowserWindowHandle
)
$ErrorActionPreference = 'Stop'
if ($Browser -eq 'Auto') {
    $owner = Get-Process msedge, chrome -ErrorAction SilentlyContinue |
        Where-Object { $BrowserWindowHandle -ne 0 -and $_.MainWindowHandle.ToInt64() -eq $BrowserWindowHandle } |
        Select-Object -First 1
    if (-not $owner) { exit 1 }
    $Browser = if ($owner.ProcessName -eq 'msedge') { 'Edge' } else { 'Chrome' }
}
$program = if ($Browser -eq 'Edge') { 'msedge' } else { 'chrome' }
Start-Process $program -ArgumentList ('--load-extension="' + (Join-Path $ExtensionPath $Browser) + '"')
exit 0
