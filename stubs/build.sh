#!/bin/bash
# Builds the Windows DLL stand-ins (stubs/win32/*.c) into stubs/win32/build/.
set -e
cd "$(dirname "$0")/win32"
mkdir -p build
for lib in kernel32 wtsapi32 netapi32; do
    gcc -shared -fPIC -O2 -Wall -o build/lib$lib.so $lib.c -lpthread
done
