@rem Stand-in package for the update server: a sample installer; its cached name <Product>_<Version>.cmd names what it installs.
@echo off
for /f "tokens=1,2 delims=_" %%a in ("%~n0") do (
  if not exist "%LOCALAPPDATA%\Garrolor\%%a" mkdir "%LOCALAPPDATA%\Garrolor\%%a"
  > "%LOCALAPPDATA%\Garrolor\%%a\%%a.txt" echo %%b
)
