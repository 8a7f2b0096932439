#!/usr/bin/env bash
# Builds every part that compiles (the native stand-ins in stubs/native too) and, with "test", runs the tests.
set -euo pipefail
cd "$(dirname "$0")"
if [ -f stubs/native/CMakeLists.txt ]; then
  cmake -S stubs/native -B build/native -DCMAKE_BUILD_TYPE=Release >/dev/null
  cmake --build build/native -j >/dev/null
  export LD_LIBRARY_PATH="$PWD/build/native${LD_LIBRARY_PATH:+:$LD_LIBRARY_PATH}"
fi
dotnet build KQ.slnx -c Release -nologo -v q
if [ "${1:-}" = "test" ]; then
  mkdir -p build
  rc=0
  dotnet test tests/Tests.csproj -c Release --no-build -nologo --logger "console;verbosity=normal" >build/test.log 2>&1 || rc=$?
  cat build/test.log
  passed=$(grep -c '^\s*Passed ' build/test.log || true)
  failed=$(grep -c '^\s*Failed ' build/test.log || true)
  echo "$passed passed, $failed failed"
  [ "$rc" = 0 ] && [ "$failed" = 0 ]
fi
