#!/usr/bin/env bash
# Runs the program once against the stand-ins (stubs/setup.sh first): the central stand-in prints
# what it receives, then the blobs that arrived in Azurite are listed with their contents.
cd "$(dirname "$0")"
python3 central.py & central=$!
sleep 1
(cd ../src && dotnet run)
kill $central
blob=http://127.0.0.1:10000/devstoreaccount1/backups
sas=$(cat sastoken)
for name in $(curl -s "$blob?restype=container&comp=list&$sas" | grep -o '<Name>[^<]*' | cut -c7-); do
	echo "== blob $name"
	curl -s "$blob/$name?$sas"
done
