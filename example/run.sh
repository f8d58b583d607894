#!/usr/bin/env bash
# Starts the SQL Server stand-in on a free port, prints a create script and a drop script
# for the example's tables, then stops the stand-in.
set -euo pipefail
cd "$(dirname "$0")/.."
dotnet build stubs/SqlServerStandIn -v q -nologo
dotnet build example -v q -nologo

portfile=$(mktemp)
mono stubs/SqlServerStandIn/bin/Debug/net48/SqlServerStandIn.exe 0 > "$portfile" &
server=$!
trap 'kill $server; rm -f "$portfile"' EXIT
until [ -s "$portfile" ]; do sleep 0.2; done
connection="Data Source=127.0.0.1,$(head -1 "$portfile");Initial Catalog=Shop"

mono example/bin/Debug/net48/SqlAuditExample.exe "$connection" CreateAllAuditTablesTriggersAndViews
mono example/bin/Debug/net48/SqlAuditExample.exe "$connection" DropAllAuditTablesTriggersAndViews
