#!/bin/bash
# Runs each mode under Xvfb with a download server.
dotnet build -o bin -v q || exit 1
e="timeout 30 mono $PWD/bin/UlpianoBootstrap.exe"
export TMPDIR=$(mktemp -d) PATH=$PWD/stubs:$PATH DISPLAY=:99
cd $TMPDIR && cp $OLDPWD/bin/U*.exe UninstallUlpiano.exe && mkdir www && head -c 9999 /dev/urandom >www/Ulpiano.msix
Xvfb :99 2>/dev/null & python3 -m http.server -b 127.0.0.1 -d www 8000 &>/dev/null &
trap 'pkill -f Bootstrap.exe; kill %1 %2' EXIT
sleep 2
ok() { [ $? = 0 ] && ((++pass)) || { ((++fail)); echo FAIL: $1; }; }
# the elevated run outlives the first
logged() { for i in {1..30}; do grep -q "$1" UlpianoBootstrap.log && return; sleep 1; done; false; }
$e --mock && logged simulacao && [ ! -e WindowsApps -a ! -e Ulpiano.msix ]; ok mock
$e && logged "instalacao concluida" && cmp www/Ulpiano.msix WindowsApps/Ulpiano.msix; ok install
timeout 30 mono UninstallUlpiano.exe && logged desinstalacao.codigo=0 && [ ! -e WindowsApps/*msix ]; ok uninstall
rm www/Ulpiano.msix
$e & logged "erro no download: .*404"; ok "download 404"
echo "$((pass)) passed, $((fail)) failed"
[ -z $fail ]
