#!/usr/bin/env bash
# Builds the stand-ins into stubs/bin (copied beside every program by Directory.Build.props):
# libwinapi.so (Windows API shim), sumocore.dll (core stand-in, an ELF library under the name the
# code loads) and slcompiler.exe (compiler stand-in).
set -eu
cd "$(dirname "$0")"
mkdir -p bin
gcc -O2 -Wall -shared -fPIC -o bin/libwinapi.so WinApi/winapi.c -ldl
# nodelete: a FreeLibrary at exit must not unmap code that a session thread still runs.
gcc -O2 -Wall -shared -fPIC -Wl,-z,nodelete -o bin/sumocore.dll SumoCore/sumocore.c -lpthread
mcs -nologo -r:System.Xml.dll -r:System.Xml.Linq.dll -out:bin/slcompiler.exe SlCompiler/slcompiler.cs
