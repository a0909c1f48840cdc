#!/usr/bin/env bash
# Builds every project and runs the tests under Mono; prints "N passed, N failed" last.
set -euo pipefail
cd "$(dirname "$0")"
export MONO_IOMAP=all
dotnet build Talnelio.slnx -nologo -v q -c Release
runner="$HOME/.nuget/packages/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe"
status=0
# The options panel test needs a display: Xvfb gives one where none is set.
display=(); [ -z "${DISPLAY:-}" ] && command -v xvfb-run >/dev/null && display=(xvfb-run -a)
"${display[@]}" mono "$runner" tests/bin/Release/net48/Tests.dll -noappdomain -xml tests/bin/results.xml || status=$?
python3 - <<'PY'
import xml.etree.ElementTree as ET
a = ET.parse("tests/bin/results.xml").getroot().find("assembly")
print(f"{int(a.get('passed'))} passed, {int(a.get('failed')) + int(a.get('errors', 0))} failed, {int(a.get('skipped'))} skipped")
PY
exit $status
