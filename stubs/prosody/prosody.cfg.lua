-- Configuration of Debian's prosody for the Jabber tests and tries: host localhost on 127.0.0.1,
-- STARTTLS on 5222, direct TLS on 5223, in-band registration allowed. start.sh makes the
-- self-signed certificate and the data folder named by PROSODY_DIR.
local dir = os.getenv("PROSODY_DIR")
run_as_root = true
pidfile = dir .. "/prosody.pid"
data_path = dir
log = { info = dir .. "/prosody.log" }
interfaces = { "127.0.0.1" }
c2s_ports = { 5222 }
c2s_direct_tls_ports = { 5223 }
s2s_ports = { }
c2s_require_encryption = false
allow_registration = true
min_seconds_between_registrations = 0
authentication = "internal_plain"
modules_enabled = { "roster", "saslauth", "tls", "disco", "register", "vcard", "posix", "ping" }
modules_disabled = { "s2s" }
limits = { c2s = { rate = "1mb/s" } }
certificates = dir
ssl = { key = dir .. "/localhost.key", certificate = dir .. "/localhost.crt" }
VirtualHost "localhost"
