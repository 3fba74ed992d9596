#!/bin/sh
# Stand-in for the Windows batch file: installs the E4 sensor driver package.
pnputil -i -a Sensor.inf
