#!/bin/bash
# Builds the native stand-ins (stubs/native/*.c) into shared libraries in the folder given, e.g. the
# program's output folder: libuser32.so, libkernel32.so, libwinmm.so, libshell32.so, libgireventlib.so.
set -e
out="${1:?usage: build.sh OUTPUT_FOLDER}"
src="$(cd "$(dirname "$0")" && pwd)"
mkdir -p "$out"
for lib in kernel32 winmm shell32 gireventlib; do
	gcc -shared -fPIC -O2 -Wall -o "$out/lib$lib.so" "$src/$lib.c"
done
gcc -shared -fPIC -O2 -Wall -o "$out/libuser32.so" "$src/user32.c" -lX11 -lpthread
