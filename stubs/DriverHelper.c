/* Stand-in for the Windows DriverHelper library, built to libDriverHelper.so.
 * existsDriverStartsWith counts the packages in the driver store (the folder named by
 * DRIVER_STORE, default /tmp/driverstore) whose DeviceDesc begins with name. */
#include <dirent.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

int existsDriverStartsWith(const char *name)
{
	const char *store = getenv("DRIVER_STORE");
	DIR *dir;
	struct dirent *entry;
	char path[4096], line[1024];
	int count = 0;

	if (!store)
		store = "/tmp/driverstore";
	if (!(dir = opendir(store)))
		return 0;
	while ((entry = readdir(dir)) != NULL) {
		FILE *inf;
		if (entry->d_name[0] == '.')
			continue;
		snprintf(path, sizeof path, "%s/%s", store, entry->d_name);
		if (!(inf = fopen(path, "r")))
			continue;
		while (fgets(line, sizeof line, inf)) {
			if (strncmp(line, "DeviceDesc=\"", 12) == 0 && strncmp(line + 12, name, strlen(name)) == 0) {
				count++;
				break;
			}
		}
		fclose(inf);
	}
	closedir(dir);
	return count;
}
