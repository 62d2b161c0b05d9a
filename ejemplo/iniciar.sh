#!/usr/bin/env bash
# Inicia los simulados (socat, PinPad con una tarjeta chip de crédito, pasarela en 127.0.0.1:8085)
# y corre el ejemplo contra ellos. Argumento opcional: el modelo del PinPad, V (Vx820) o I (iPP320).
set -euo pipefail
cd "$(dirname "$0")/.."
modelo="${1:-V}"
command -v socat >/dev/null || { echo "Falta socat (apt-get install -y socat)"; exit 1; }
for proyecto in stubs/PinPad stubs/Pasarela ejemplo; do dotnet build "$proyecto" -nologo -v q; done
trap 'kill $(jobs -p) 2>/dev/null || true' EXIT
socat pty,raw,echo=0,link=/tmp/pinpad pty,raw,echo=0,link=/tmp/pinpad-dispositivo &
sleep 1
dotnet stubs/PinPad/bin/Debug/net10.0/PinPad.dll --puerto /tmp/pinpad-dispositivo --modelo "$modelo" --serial 27512345 --chip &
dotnet stubs/Pasarela/bin/Debug/net10.0/Pasarela.dll 8085 1000 &
sleep 2
dotnet ejemplo/bin/Debug/net10.0/Ejemplo.dll /tmp/pinpad http://127.0.0.1:8085/pos "$modelo"
