#!/bin/sh
# Stand-in for macOS IOKit: compiles IOKit.c and installs it at the path LiPo's DllImports name,
# /System/Library/Frameworks/IOKit.framework/IOKit (needs write access there, e.g. root).
set -e
dir=$(cd "$(dirname "$0")" && pwd)
mkdir -p /System/Library/Frameworks/IOKit.framework
cc -shared -fPIC -O2 -o /System/Library/Frameworks/IOKit.framework/IOKit "$dir/IOKit.c"
echo "installed /System/Library/Frameworks/IOKit.framework/IOKit"
