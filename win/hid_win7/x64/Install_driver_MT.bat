#!/bin/sh
# Stand-in for the Windows batch file: installs the multitouch (MT) HID driver package.
pnputil -i -a MT.inf
