/* Stands in for kernel32.dll under Mono on Linux: SetProcessWorkingSetSize, which the program calls with
 * (-1, -1) to trim its working set; the nearest here is handing the heap's free pages back to the
 * system (malloc_trim). Other limits are accepted as they are: Linux sets none per process. */
#include <malloc.h>
#include <stdint.h>

int SetProcessWorkingSetSize(intptr_t process, int minimum, int maximum)
{
	if (minimum == -1 && maximum == -1)
		malloc_trim(0);
	return 1;
}
