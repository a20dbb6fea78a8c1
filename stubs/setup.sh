#!/usr/bin/env bash
# Stands in for the database hosts that CSUtilities reaches: installs and starts what its DBMS
# codes need on this machine and registers its ODBC data sources. Run as root; idempotent.
set -euo pipefail
here=$(cd "$(dirname "$0")" && pwd)

missing=()
for package in unixodbc libsqliteodbc odbc-mariadb mariadb-server; do
    dpkg -s "$package" >/dev/null 2>&1 || missing+=("$package")
done
if [ ${#missing[@]} -gt 0 ]; then
    apt-get update -q
    DEBIAN_FRONTEND=noninteractive apt-get install -y -q "${missing[@]}"
fi

# The MySQL or SQL Server host behind ElreRia_SQL: MariaDB, its database and the login.
mysqladmin ping >/dev/null 2>&1 || service mariadb start
mariadb -e "CREATE DATABASE IF NOT EXISTS ElreRia;
    CREATE USER IF NOT EXISTS 'elreria'@'localhost' IDENTIFIED BY 'elreria_pw';
    GRANT ALL ON ElreRia.* TO 'elreria'@'localhost';"

# The Access database: a SQLite file in a folder of its own, where odbc.ini places it.
mkdir -p /var/lib/csutilities
odbcinst -i -s -l -f "$here/odbc.ini"

# The SQL Server host for MSSQL_SQL_CONNECTION: tds_standin.py on 127.0.0.1:1433, with its own data.
standin_listening() { (exec 3<>/dev/tcp/127.0.0.1/1433) 2>/dev/null; }
if ! standin_listening; then
    nohup python3 "$here/tds_standin.py" /var/lib/csutilities/tds >/var/log/tds_standin.log 2>&1 &
    for attempt in $(seq 50); do
        standin_listening && break
        sleep 0.1
    done
fi
