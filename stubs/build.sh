#!/bin/bash
# Builds the stand-ins into stubs/out: the stub CA (trusted by Mono through cert-sync --user) and its
# certificates, wintrust for Mono, the signed vendor installer and the files the stub server serves.
set -e
cd "$(dirname "$0")"
mkdir -p out/files/pub out/lib
cd out

certificate() { # name subject extensions [self]
    openssl req -newkey rsa:2048 -nodes -keyout "$1.key" -out "$1.csr" -subj "$2" 2>/dev/null
    printf "%s\n" "$3" > "$1.ext"
    if [ -n "$4" ]; then
        openssl x509 -req -in "$1.csr" -signkey "$1.key" -days 3650 -out "$1.pem" -extfile "$1.ext" 2>/dev/null
    else
        openssl x509 -req -in "$1.csr" -CA ca.pem -CAkey ca.key -CAcreateserial -days 3650 -out "$1.pem" -extfile "$1.ext" 2>/dev/null
    fi
}

if [ ! -f ca.pem ]; then
    openssl req -x509 -newkey rsa:2048 -nodes -keyout ca.key -out ca.pem -days 3650 \
        -subj "/O=IXVEVO Stub CA/CN=IXVEVO Stub Root CA $(date +%s%N)" 2>/dev/null  # a name of its own: Mono finds issuers by name
    hosts="subjectAltName=DNS:*.vendor.example,DNS:*.vendorcorp.example,DNS:*.vendorcloud.example"
    certificate server "/C=US/O=IXVEVO/CN=*.vendor.example" "$hosts
extendedKeyUsage=serverAuth"
    certificate foreign "/C=US/O=Other Corp/CN=*.vendor.example" "$hosts
extendedKeyUsage=serverAuth"
    certificate untrusted "/C=US/O=IXVEVO/CN=*.vendor.example" "$hosts
extendedKeyUsage=serverAuth" self
    certificate codesign "/C=US/O=IXVEVO/CN=IXVEVO Code Signing" "extendedKeyUsage=codeSigning"
    certificate othersign "/C=US/O=Other Corp/CN=Other Code Signing" "extendedKeyUsage=codeSigning"
    cert-sync --user ca.pem >/dev/null
fi

[ -f lib/libwintrust.so ] || gcc -shared -fPIC -O2 -o lib/libwintrust.so ../wintrust/wintrust.c

sign() { # cert input output
    rm -f "$3"
    osslsigncode sign -certs "$1.pem" -key "$1.key" -n "IXVEVO stub installer" -in "$2" -out "$3" >/dev/null
}

if [ ! -f files/pub/sp12345.exe ]; then
    mcs -nologo -out:installer.exe ../installer/Installer.cs
    mcs -nologo -define:NEWER -out:installer-newer.exe ../installer/Installer.cs
    sign codesign installer.exe files/pub/sp12345.exe
    cp files/pub/sp12345.exe files/pub/sp12346.exe
    sign codesign installer-newer.exe files/pub/sp10001.exe
    sign othersign installer.exe files/pub/sp77777.exe
    # a tampered copy: one byte of the signed code changed after signing
    python3 - <<'PY'
data = bytearray(open("files/pub/sp12345.exe", "rb").read())
mark = "IXVEVO stub installer".encode("utf-16-le")
data[data.index(mark)] ^= 0x20
open("files/pub/sp99999.exe", "wb").write(data)
PY
    printf "IXVEVO stub manual\n" > files/pub/manual.pdf
    printf "IXVEVO stub release notes\n" > files/pub/notes.txt
    head -c 262144 /dev/urandom > files/pub/data.zip
fi
