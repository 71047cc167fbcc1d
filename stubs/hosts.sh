#!/bin/bash
# Starts the hosts that stand in for SQL Server and the mail server on this machine:
# PostgreSQL behind the SQL Server stand-in (stubs/SqlServer, 127.0.0.1:14330) and Debian's
# aiosmtpd (127.0.0.1:2525, mails in .run/mail/new). The database is made anew with the schema and
# the sample.
set -e
cd "$(dirname "$0")/.."
RUN=$PWD/.run
mkdir -p "$RUN/mail/tmp" "$RUN/mail/new" "$RUN/mail/cur" "$RUN/eventlog"
PG="Host=/var/run/postgresql;Username=root;Database=dralanix"
STANDIN="dotnet stubs/SqlServer/bin/Debug/net10.0/SqlServer.dll"

pg_ctlcluster 15 main start 2>/dev/null || true
su postgres -c "psql -Xq -c 'DO \$\$ BEGIN CREATE ROLE root SUPERUSER LOGIN; EXCEPTION WHEN duplicate_object THEN NULL; END \$\$'"
pkill -f SqlServer.dll || true
su postgres -c "dropdb --if-exists dralanix && createdb -O root dralanix"
$STANDIN --postgres "$PG" --load ValsaLio/schema.sql
sed "s/@MACHINE@/$(hostname)/" stubs/sample.sql > "$RUN/sample.sql"
$STANDIN --postgres "$PG" --load "$RUN/sample.sql"

pkill -f aiosmtpd || true
nohup $STANDIN --port 14330 --login dralanix --password Valsa2026 --postgres "$PG" > "$RUN/sqlserver.log" 2>&1 &
nohup /usr/bin/python3 -m aiosmtpd -n -l 127.0.0.1:2525 -c aiosmtpd.handlers.Mailbox "$RUN/mail" > "$RUN/smtp.log" 2>&1 &
for i in $(seq 50); do
    grep -q listening "$RUN/sqlserver.log" && (echo > /dev/tcp/127.0.0.1/2525) 2>/dev/null && exit 0
    sleep 0.2
done
echo "hosts did not start" >&2; cat "$RUN/sqlserver.log" "$RUN/smtp.log" >&2; exit 1
