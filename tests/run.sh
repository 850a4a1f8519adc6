#!/usr/bin/env bash
# Builds every project, then runs the xunit tests under Mono inside a virtual X display.
# The tests run with a HOME of their own, so the registry keys they write (Mono keeps them under
# HOME) stay apart from a user's. Prints last a line "N passed, N failed"; exits non-zero on a build or test failure.
set -u
cd "$(dirname "$0")/.."
export MONO_IOMAP=all
dotnet build dorraNo.sln -nologo -v q || { echo "0 passed, 1 failed"; exit 1; }
runner=$(find "${NUGET_PACKAGES:-$HOME/.nuget/packages}/xunit.runner.console/2.9.3/tools/net452" -name xunit.console.exe | head -n 1)
result=$(mktemp)
HOME="$(mktemp -d)" xvfb-run -a mono "$runner" tests/bin/Debug/net48/Tests.dll -noshadow -parallel none -xml "$result" "$@"
code=$?
python3 - "$result" "$code" <<'PY'
import sys, xml.etree.ElementTree as ET
try:
    runs = ET.parse(sys.argv[1]).getroot().findall("assembly")
    passed = sum(int(a.get("passed", 0)) for a in runs)
    failed = sum(int(a.get("failed", 0)) + int(a.get("errors", 0)) for a in runs)
except Exception:
    passed, failed = 0, 1
if sys.argv[2] != "0" and failed == 0:
    failed = 1
print(f"{passed} passed, {failed} failed")
sys.exit(1 if failed else 0)
PY
