#!/usr/bin/env bash
# Starts the stand-ins the program and its tests use: PostgreSQL with the seed database (the phone
# system's data), the pg_dump path the code names linked to this machine's, and Azurite with the
# container the tasks name.
set -e
cd "$(dirname "$0")"
command -v pg_ctlcluster >/dev/null || { apt-get update && apt-get install -y postgresql; }
v=$(ls /usr/lib/postgresql | sort -n | tail -1)
pg_ctlcluster "$v" main status >/dev/null || pg_ctlcluster "$v" main start
su postgres -c "psql -q -v ON_ERROR_STOP=1" < seed.sql
mkdir -p /usr/lib/postgresql/11/bin /tmp/pelrolio
ln -sf "/usr/lib/postgresql/$v/bin/pg_dump" /usr/lib/postgresql/11/bin/pg_dump
command -v azurite-blob >/dev/null || npm install -g azurite@3.37.0
blob=http://127.0.0.1:10000/devstoreaccount1
if ! curl -s -o /dev/null 127.0.0.1:10000; then
	setsid azurite-blob --blobHost 127.0.0.1 --blobPort 10000 --disableTelemetry --silent --location /tmp/azurite >/dev/null 2>&1 < /dev/null &
	for i in $(seq 60); do curl -s -o /dev/null 127.0.0.1:10000 && break; sleep 0.5; done
fi
curl -s -o /dev/null -X PUT -H "Content-Length: 0" "$blob/backups?restype=container&$(cat sastoken)"
