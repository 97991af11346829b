/* Stands in for shell32.dll under Mono on Linux: the special-folder calls answer with the folders of the
 * home directory (as Mono's Environment.GetFolderPath does); the icon calls return no icon. */
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/stat.h>

#define S_OK 0
#define E_FAIL ((int)0x80004005)

static int folder_path(int csidl, char *path, int create)
{
	static const struct { int csidl; const char *dir; } folders[] = {
		{0x00, "/Desktop"}, {0x05, ""}, {0x0D, "/Music"}, {0x0E, "/Videos"}, {0x10, "/Desktop"},
		{0x14, "/.fonts"}, {0x1A, "/.config"}, {0x1C, "/.local/share"}, {0x27, "/Pictures"}, {0x28, ""}};
	const char *home = getenv("HOME");
	unsigned int i;
	for (i = 0; home && i < sizeof(folders) / sizeof(folders[0]); i++) {
		if (folders[i].csidl == (csidl & 0xFF)) {
			snprintf(path, 260, "%s%s", home, folders[i].dir);
			if (create)
				mkdir(path, 0755);
			return 1;
		}
	}
	return 0;
}

int SHGetFolderPath(intptr_t hwndOwner, int nFolder, intptr_t hToken, uint32_t dwFlags, char *pszPath)
{
	if (pszPath == NULL || !folder_path(nFolder, pszPath, nFolder & 0x8000))	/* CSIDL_FLAG_CREATE */
		return E_FAIL;
	return S_OK;
}

int SHGetSpecialFolderPath(int hwndOwner, char *lpszPath, int nFolder, int fCreate)
{
	return lpszPath != NULL && folder_path(nFolder, lpszPath, fCreate);
}

/* The item id list of the folder: one item holding its path, then the terminating zero. */
int SHGetSpecialFolderLocation(intptr_t hwndOwner, int nFolder, void **ppidl)
{
	char path[260];
	unsigned short cb;
	unsigned char *pidl;
	*ppidl = NULL;
	if (!folder_path(nFolder, path, 0))
		return E_FAIL;
	cb = 2 + strlen(path) + 1;
	pidl = calloc(1, cb + 2);
	if (pidl == NULL)
		return E_FAIL;
	memcpy(pidl, &cb, 2);
	strcpy((char *)pidl + 2, path);
	*ppidl = pidl;
	return S_OK;
}

/* Only icons are asked for, and there are none: the info comes back empty and the call fails. */
intptr_t SHGetFileInfo(const char *pszPath, int dwFileAttributes, void *psfi, int cbFileInfo, int uFlags)
{
	if (psfi != NULL && cbFileInfo > 0)
		memset(psfi, 0, cbFileInfo);
	return 0;
}

/* No icons to extract: none is handed back. */
int ExtractIconExW(const uint16_t *lpszFile, int nIconIndex, intptr_t *phiconLarge, intptr_t *phiconSmall, int nIcons)
{
	if (phiconLarge)
		*phiconLarge = 0;
	if (phiconSmall)
		*phiconSmall = 0;
	return 0;
}
