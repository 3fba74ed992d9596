#!/bin/sh
# Stand-in for the Windows batch file: installs the E3 sensor driver package.
pnputil -i -a Sensor.inf
