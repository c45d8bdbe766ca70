"""Stand-in for the iPhone (there is no device here): starts one service of the stand-in device.

libiosstandin.so runs `python3 serve.py NAME DEVICE_FOLDER [OPTIONS_XML]` with the service's end of a
socketpair on fd 3 and a pipe on fd 4 (AFC root, see Channel.set_afc_root). The service is the file
NAME.py beside this one; its function serve(channel) talks to the host until it returns or the host
closes the connection.
"""
import importlib.util
import os
import plistlib
import socket
import sys
import traceback

sys.dont_write_bytecode = True
sys.path.insert(0, os.path.dirname(os.path.abspath(__file__)))

import standin  # noqa: E402


def main():
    name, device = sys.argv[1], sys.argv[2]
    options = plistlib.loads(sys.argv[3].encode()) if len(sys.argv) > 3 and sys.argv[3] else {}
    path = os.path.join(os.path.dirname(os.path.abspath(__file__)), name + ".py")
    spec = importlib.util.spec_from_file_location("service_" + name.replace(".", "_"), path)
    module = importlib.util.module_from_spec(spec)
    spec.loader.exec_module(module)
    sock = socket.socket(fileno=3)
    try:
        afc_fd = 4 if os.fstat(4) else None
    except OSError:
        afc_fd = None
    channel = standin.Channel(sock, name, device, options, afc_fd)
    try:
        module.serve(channel)
    except (standin.Closed, ConnectionError):
        pass
    except Exception:
        standin.log(name, traceback.format_exc())
        return 1
    finally:
        sock.close()
    return 0


if __name__ == "__main__":
    sys.exit(main())
