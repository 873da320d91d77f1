#!/usr/bin/env bash
# Builds everything, then runs each test in a process of its own (the app keeps static state).
set -u
cd "$(dirname "$0")/.."
dotnet build MitaTo.sln -nologo -v q || exit 1
names=$(dotnet test tests/tests.csproj --no-build --list-tests 2>/dev/null | sed -n 's/^    //p' | sort -u)
passed=0; failed=0
for name in $names; do
  if out=$(timeout 300 dotnet test tests/tests.csproj --no-build --filter "FullyQualifiedName=$name" 2>&1); then
    echo "PASS $name"; passed=$((passed + 1))
  else
    echo "FAIL $name"; echo "$out" | tail -60; failed=$((failed + 1))
  fi
done
echo "$passed passed, $failed failed"
[ "$failed" -eq 0 ] && [ "$passed" -gt 0 ]
