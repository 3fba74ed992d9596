#!/bin/sh
# Stand-in for the Windows batch file: installs the E2 sensor driver package.
pnputil -i -a Sensor.inf
