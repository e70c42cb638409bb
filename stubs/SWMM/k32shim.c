/*
 * Stand-in for the two kernel32.dll calls of 003 Kernel32Wrapper on Linux (mapped by the dllmap in
 * CalviNor.OpenMI.Wrapper.Swmm.dll.config): LoadLibrary opens a library with dlopen, FreeLibrary
 * closes it once and returns 0 (FALSE), which ends the caller's release loop.
 */
#include <dlfcn.h>

void *LoadLibrary(const char *name) { return dlopen(name, RTLD_NOW); }

int FreeLibrary(void *handle)
{
    if (handle) dlclose(handle);
    return 0;
}
