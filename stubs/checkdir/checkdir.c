/*
 * Stand-in for checkdir.dll, the native library that vCoachLaunch calls; it is not part of this
 * project. Built into libcheckdir.so, which Mono loads for checkdir.dll.
 * SetFolderPr protects a folder by restricting it to its owner: 1 when done, 0 when that fails
 * (a folder that does not exist).
 */
#include <sys/stat.h>

int SetFolderPr(const char *sFolderPath)
{
	return chmod(sFolderPath, 0700) == 0 ? 1 : 0;
}
