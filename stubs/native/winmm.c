/* Stands in for winmm.dll under Mono on Linux: PlaySound reads the wave file it is given, records each
 * one it could read in winmm.log in the working directory and answers whether it could (it plays no
 * sound); waveOutGetVolume/waveOutSetVolume keep the master volume (low word left, high word right
 * channel) for this process. */
#include <stdint.h>
#include <stdio.h>
#include <string.h>

static volatile uint32_t volume = 0xFFFFFFFF;

int PlaySound(const char *file, intptr_t module, int flags)
{
	char head[12], buf[4096];
	size_t n;
	int ok;
	FILE *f;
	if (file == NULL || (f = fopen(file, "rb")) == NULL)
		return 0;
	n = fread(head, 1, sizeof(head), f);
	while (fread(buf, 1, sizeof(buf), f) > 0)
		;
	ok = !ferror(f) && n == sizeof(head) && memcmp(head, "RIFF", 4) == 0 && memcmp(head + 8, "WAVE", 4) == 0;
	fclose(f);
	if (ok && (f = fopen("winmm.log", "a")) != NULL)
	{
		fprintf(f, "PlaySound %s\n", file);
		fclose(f);
	}
	return ok;
}

int waveOutGetVolume(intptr_t hwo, uint32_t *dwVolume)
{
	if (dwVolume == NULL)
		return 11;	/* MMSYSERR_INVALPARAM */
	*dwVolume = volume;
	return 0;
}

int waveOutSetVolume(intptr_t hwo, uint32_t dwVolume)
{
	volume = dwVolume;
	return 0;
}
