/* Stands in for gireventlib.dll, the library that hands an event string with up to three payloads to the
 * Girder automation program: there is no Girder here, so each event is recorded in girder.log in the
 * working directory. Returns 0 when recorded, -1 when not. */
#include <stdio.h>
#include <time.h>

int gir_send_event_easy(const char *event, int device, const char *pld1, const char *pld2, const char *pld3)
{
	time_t now = time(NULL);
	char stamp[32];
	FILE *f = fopen("girder.log", "a");
	if (f == NULL)
		return -1;
	strftime(stamp, sizeof(stamp), "%Y-%m-%dT%H:%M:%S", localtime(&now));
	fprintf(f, "%s %s device=%d payload=%s|%s|%s\n", stamp, event ? event : "", device, pld1 ? pld1 : "", pld2 ? pld2 : "", pld3 ? pld3 : "");
	fclose(f);
	return 0;
}
