/*
 * Stand-in for kernel32.dll's LocalFree, which can't be had here: it frees the blobs the
 * crypt32 stand-in allocates.
 */
#include <stdlib.h>

void *LocalFree(void *hMem)
{
    free(hMem);
    return NULL;
}
