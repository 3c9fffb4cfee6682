#!/usr/bin/env bash
# Builds the solution, lays out the site and starts it on 127.0.0.1 with its stand-ins:
# the SQL Server stand-in, a mail sink, fastcgi-mono-server4 and nginx.
#   bash site.sh        starts them, prints the page's URL, and stops them all on Ctrl+C
#   bash site.sh test   starts them, runs the tests, and stops them all
set -eu
cd "$(dirname "$0")"
root=$PWD
run=$root/run
SQL_PORT=14330 SMTP_PORT=2525 FASTCGI_PORT=9000 WEB_PORT=8080
dotnet build src/SearchForCollaborators -nologo -v q
dotnet build stubs/SqlServer -nologo -v q
mkdir -p "$run"
rm -f "$run/aspnetdb.sqlite"
trap 'kill $(jobs -p) 2>/dev/null; wait' EXIT
dotnet stubs/SqlServer/bin/Debug/net10.0/SqlServerStandIn.dll $SQL_PORT "$run/aspnetdb.sqlite" src/SearchForCollaborators/SQL > "$run/sql.log" 2>&1 &
/usr/bin/python3 -u -m aiosmtpd -n -l 127.0.0.1:$SMTP_PORT > "$run/mail.log" 2>&1 &
fastcgi-mono-server4 /applications=/my:"$root/site/" /socket=tcp:127.0.0.1:$FASTCGI_PORT > "$run/fastcgi.log" 2>&1 &
cat > "$run/nginx.conf" <<NGINX
daemon off;
pid $run/nginx.pid;
error_log $run/nginx.log;
events {}
http {
    access_log off;
    server {
        listen 127.0.0.1:$WEB_PORT;
        location /my/ {
            root $root/site;
            include /etc/nginx/fastcgi_params;
            fastcgi_param SCRIPT_FILENAME \$document_root\$fastcgi_script_name;
            fastcgi_param PATH_INFO "";
            fastcgi_pass 127.0.0.1:$FASTCGI_PORT;
        }
    }
}
NGINX
nginx -c "$run/nginx.conf" &
for port in $SQL_PORT $SMTP_PORT $FASTCGI_PORT $WEB_PORT; do
    timeout 60 bash -c "until (: > /dev/tcp/127.0.0.1/$port) 2>/dev/null; do sleep 0.5; done"
done
export SITE_URL=http://127.0.0.1:$WEB_PORT/my SITE_DIR=$root/site MAIL_LOG=$run/mail.log
if [ "${1:-}" = test ]; then
    dotnet test tests/SearchForCollaborators.Tests -nologo --filter "Category!=MailSinkStopped&Category!=DatabaseStopped"
    kill %2 && wait %2 || true
    dotnet test tests/SearchForCollaborators.Tests -nologo --no-build --filter "Category=MailSinkStopped"
    kill %1 && wait %1 || true
    dotnet test tests/SearchForCollaborators.Tests -nologo --no-build --filter "Category=DatabaseStopped"
else
    echo "Mails sent go to $MAIL_LOG"
    echo "Users With Matching Expertise: $SITE_URL/_layouts/SearchForCollaborators/Users_With_Matching_Expertise.aspx"
    echo "Both web parts on one page:    $SITE_URL/WebParts.aspx"
    echo "Press Ctrl+C to stop."
    wait
fi
