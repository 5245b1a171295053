#!/usr/bin/env bash
# Sets up the stand-in for the "Microsoft Access Driver (*.mdb, *.accdb)" on this Linux machine:
# installs unixODBC, the SQLite ODBC driver and the tools (only when missing), builds the wrapper
# and its odbcinst.ini into stubs/build (point ODBCSYSINI there), and creates
# <program folder>/Data/ReferenceCatalog.accdb from the shipped schema src/Data/ReferenceCatalog.sql.
# Usage: bash stubs/setup.sh <built program folder>
set -euo pipefail
here=$(cd "$(dirname "$0")" && pwd)
target=${1:?usage: bash stubs/setup.sh <built program folder>}

missing=()
for package in unixodbc unixodbc-dev libsqliteodbc sqlite3 gcc libc6-dev; do
    dpkg-query -W -f='${Status}' "$package" 2>/dev/null | grep -q 'install ok installed' || missing+=("$package")
done
if ((${#missing[@]})); then
    sudo=; [ "$(id -u)" -eq 0 ] || sudo=sudo
    $sudo apt-get update
    $sudo env DEBIAN_FRONTEND=noninteractive apt-get install -y --no-install-recommends "${missing[@]}"
fi

driver=$(dpkg -L libsqliteodbc | grep '/libsqlite3odbc\.so$' | head -n 1)
mkdir -p "$here/build"
gcc -shared -fPIC -O2 -Wall -DSQLITE_DRIVER="\"$driver\"" -o "$here/build/libaccess_standin.so" "$here/access_standin.c" \
    -Wl,--no-as-needed "$driver" -Wl,-rpath,"$(dirname "$driver")" -ldl
sed "/^Driver/s|@BUILD@|$here/build|" "$here/odbcinst.ini" > "$here/build/odbcinst.ini"

mkdir -p "$target/Data"
rm -f "$target/Data/ReferenceCatalog.accdb"
sqlite3 "$target/Data/ReferenceCatalog.accdb" < "$here/../src/Data/ReferenceCatalog.sql"
echo "Stand-in ready: ODBCSYSINI=$here/build, catalogue $target/Data/ReferenceCatalog.accdb"
