/* Stand-in for User32.dll under Mono (built as libUser32.so), since the desktop's input is a device here.
 * It writes one line for each key event that SendInput receives, "down vk 65" or "up unicode 233", to the
 * file that UCAGENT_USER32_LOG names, or to standard error when that is unset. */
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>

#define KEYEVENTF_KEYUP 0x0002
#define KEYEVENTF_UNICODE 0x0004

typedef struct {
	uint16_t wVk;
	uint16_t wScan;
	uint32_t dwFlags;
	uint32_t time;
	void *dwExtraInfo;
} KEYBDINPUT;

typedef struct {
	uint32_t type;
	KEYBDINPUT ki;
} INPUT;

unsigned int SendInput(unsigned int count, const char *inputs, int size) {
	const char *path = getenv("UCAGENT_USER32_LOG");
	FILE *out = path ? fopen(path, "a") : stderr;
	if (!out)
		return 0;
	for (unsigned int i = 0; i < count; i++) {
		const KEYBDINPUT *ki = &((const INPUT *)(inputs + (size_t)i * size))->ki;
		fprintf(out, "%s %s %d\n", ki->dwFlags & KEYEVENTF_KEYUP ? "up" : "down",
			ki->dwFlags & KEYEVENTF_UNICODE ? "unicode" : "vk", ki->dwFlags & KEYEVENTF_UNICODE ? ki->wScan : ki->wVk);
	}
	if (path)
		fclose(out);
	else
		fflush(out);
	return count;
}

/* As a US keyboard: the virtual key in the low byte, 1 (Shift) in the high byte for capitals. */
short VkKeyScan(uint16_t ch) {
	if (ch >= 'a' && ch <= 'z')
		return ch - 'a' + 'A';
	if (ch >= 'A' && ch <= 'Z')
		return 0x100 | ch;
	if ((ch >= '0' && ch <= '9') || ch == ' ')
		return ch;
	return -1;
}

int ShowWindowAsync(void *hWnd, int command) {
	return 1;
}
