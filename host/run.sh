#!/usr/bin/env bash
# Starts the example host on the shipped sample data: loads the sample database, builds, then runs
# the DB export (7 and later, and earlier than 7), the gateway export and the options panel.
set -euo pipefail
cd "$(dirname "$0")/.."
bash TalnelioCommonEcmDocuShareExport/sample/load.sh
rm -rf out
dotnet build Talnelio.slnx -nologo -v q -c Release >/dev/null
host=host/bin/Release/net48/Host.exe
mono $host db host/db-options.xml out/db
mono $host db host/db-options.xml out/db-6.5 DocushareVersion=6.5
mono $host gateway host/gateway-options.xml out/gateway
xvfb-run -a mono $host wizard db host/db-options.xml 2
xvfb-run -a mono $host wizard gateway host/gateway-options.xml 2
xvfb-run -a mono $host wizard gateway - 2
xvfb-run -a mono $host wizard gateway host/gateway-options.xml 2 UseProxy=true ProxyAddress=
