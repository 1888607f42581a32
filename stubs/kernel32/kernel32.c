/*
 * Stand-in for the two kernel32 INI functions that IniFile calls through DllImport("kernel32"):
 * GetPrivateProfileString and WritePrivateProfileString. Mono can't load kernel32 outside Windows;
 * this is built into libkernel32.so beside HydraDownloader.exe, where Mono finds it.
 * As on Windows, '\' in a path is a separator and section and key names match without regard to case.
 */
#include <ctype.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>

#define LINE_MAX_LEN 4096

static FILE *open_ini(const char *file, const char *mode)
{
	char *path = strdup(file), *c;
	FILE *f;

	for (c = path; *c; c++)
		if (*c == '\\')
			*c = '/';
	f = fopen(path, mode);
	free(path);
	return f;
}

static char *trim(char *s)
{
	char *end;

	while (isspace((unsigned char)*s))
		s++;
	end = s + strlen(s);
	while (end > s && isspace((unsigned char)end[-1]))
		*--end = '\0';
	return s;
}

/* A "[name]" line: returns whether it names the section. Not a header: -1. */
static int section_header(char *s, const char *section)
{
	char *end;

	if (*s != '[' || (end = strchr(s, ']')) == NULL)
		return -1;
	*end = '\0';
	return strcasecmp(trim(s + 1), section) == 0;
}

/* A "key=value" line: returns its value where it holds the key, else NULL. */
static char *key_value(char *s, const char *key)
{
	char *eq = strchr(s, '=');

	if (eq == NULL)
		return NULL;
	*eq = '\0';
	return strcasecmp(trim(s), key) == 0 ? trim(eq + 1) : NULL;
}

int GetPrivateProfileString(const char *section, const char *key, const char *def,
			    char *ret, int size, const char *file)
{
	char line[LINE_MAX_LEN], value[LINE_MAX_LEN];
	int in_section = 0, header;
	FILE *f = open_ini(file, "r");

	snprintf(value, sizeof value, "%s", def ? def : "");
	while (f && fgets(line, sizeof line, f)) {
		char *s = trim(line), *v;

		if ((header = section_header(s, section)) >= 0)
			in_section = header;
		else if (in_section && (v = key_value(s, key)) != NULL) {
			snprintf(value, sizeof value, "%s", v);
			break;
		}
	}
	if (f)
		fclose(f);
	if (size <= 0)
		return 0;
	snprintf(ret, size, "%s", value);
	return (int)strlen(ret);
}

long WritePrivateProfileString(const char *section, const char *key, const char *val, const char *file)
{
	char *text = NULL, *line, *next;
	long len = 0;
	int in_section = 0, seen = 0, written = 0, header;
	FILE *f = open_ini(file, "rb");

	if (f) {
		fseek(f, 0, SEEK_END);
		len = ftell(f);
		rewind(f);
		text = calloc(len + 1, 1);
		len = (long)fread(text, 1, len, f);
		fclose(f);
	}
	if ((f = open_ini(file, "wb")) == NULL) {
		free(text);
		return 0;
	}
	for (line = text; line && *line; line = next) {
		char copy[LINE_MAX_LEN], *s;
		size_t n;

		next = strchr(line, '\n');
		next = next ? next + 1 : line + strlen(line);
		n = (size_t)(next - line);
		snprintf(copy, sizeof copy, "%.*s", (int)n, line);
		s = trim(copy);
		if ((header = section_header(s, section)) >= 0) {
			if (in_section && !written) {
				fprintf(f, "%s=%s\n", key, val);
				written = 1;
			}
			in_section = header;
			seen |= header;
		} else if (in_section && !written && key_value(s, key) != NULL) {
			fprintf(f, "%s=%s\n", key, val);
			written = 1;
			continue;
		}
		fwrite(line, 1, n, f);
	}
	if (!written) {
		if (len > 0 && text[len - 1] != '\n')
			fputc('\n', f);
		if (!seen)
			fprintf(f, "[%s]\n", section);
		fprintf(f, "%s=%s\n", key, val);
	}
	free(text);
	return fclose(f) == 0;
}
