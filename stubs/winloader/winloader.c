/*
 * Stand-in for the three Windows loader calls (kernel32's LoadLibrary, GetProcAddress and
 * FreeLibrary) that ComparerCmd's Plugin.cs makes, over the POSIX dynamic loader. ComparerCmd's
 * App.config maps kernel32.dll to this library with a Mono dllmap.
 */
#include <dlfcn.h>

void *LoadLibrary(const char *path)
{
    return dlopen(path, RTLD_NOW | RTLD_LOCAL);
}

void *GetProcAddress(void *module, const char *name)
{
    return dlsym(module, name);
}

/* Returns non-zero on success, as the Windows call does. */
int FreeLibrary(void *module)
{
    return module != 0 && dlclose(module) == 0;
}
