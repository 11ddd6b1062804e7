/*
 * Stand-in for M.T.API (mtapi.dll), the phone vendor's native library.
 * No phone or driver can be had here: a folder of this machine plays the phone's memory.
 * Only the functions MobileFileManager calls are here. Each operation does its work inside
 * the call and reports progress and results as M.T.API does, by posting the window message
 * given to hsOpen (under Mono: an X11 ClientMessage of _SWF_PostMessageAtom).
 *
 * Settings (environment, read when the program calls):
 *   MTAPI_PHONE    folder that is the phone's memory; unset or missing: no phone detected
 *   MTAPI_MODEL    tree (default) | list | type; anything else: unsupported handset
 *   MTAPI_CONNECT  set: the phone has function 256 and needs hsOpenConnection
 *   MTAPI_SECNUM   the phone's PIN; set: every operation checks it
 *   MTAPI_SECFUNC  with MTAPI_SECNUM: only these function numbers check it, e.g. ",516,769,"
 *   MTAPI_VERSION  what mtGetDLLVersion answers (920 when unset)
 */
#include <dirent.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/stat.h>
#include <time.h>
#include <unistd.h>
#include <X11/Xlib.h>

typedef struct { char Name[60]; int PortNum; } PFCPPortList;
typedef struct { char Name[48]; char Code[16]; char Career[16]; char Maker[16]; } PFCPHandsetList;
typedef struct { int Year, Month, Day, Hour, Minute, Second; } PFCPDate;
typedef struct {
	unsigned int FileID;
	char FileName[256];
	char FolderName[256];
	unsigned int FolderID;
	unsigned int FileSize;
	char Title[256];
	int Protect;
	PFCPDate CreatedDate;
	PFCPDate UpdatedDate;
	unsigned int Tag;
	void *Data;
	char LocalFileName[512];
} PFCPFileList;

static const char *MODELS[] = { "", "tree", "list", "type" };
static int model;                 /* mtSetHandsetで選ばれた機種 */
static Display *dpy;
static Window win;
static unsigned long wm;
static int connected;
static int secnum = -1, seclen;
static char path[256];            /* hsSetPathの現在フォルダ */
static char temp[512];            /* hsSetTempDirectory */

/* '\' を '/' に */
static void unixpath(char *dst, const char *src, size_t size)
{
	snprintf(dst, size, "%s", src);
	for (; *dst; dst++)
		if (*dst == '\\')
			*dst = '/';
}

/* 携帯のメモリのフォルダ（無い場合NULL） */
static const char *phone(void)
{
	struct stat st;
	const char *p = getenv("MTAPI_PHONE");
	return p && stat(p, &st) == 0 && S_ISDIR(st.st_mode) ? p : NULL;
}

static void post(unsigned int wparam, unsigned int done, unsigned int total)
{
	XEvent ev;
	if (!dpy)
		return;
	memset(&ev, 0, sizeof(ev));
	ev.xclient.type = ClientMessage;
	ev.xclient.window = win;
	ev.xclient.message_type = XInternAtom(dpy, "_SWF_PostMessageAtom", False);
	ev.xclient.format = 32;
	ev.xclient.data.l[0] = win;
	ev.xclient.data.l[1] = wm;
	ev.xclient.data.l[2] = wparam;
	ev.xclient.data.l[3] = done | total << 16;
	XSendEvent(dpy, win, False, 0, &ev);
	XFlush(dpy);
}

int hsCanUseFunctionE(int func)
{
	switch (func) {
	case 256: return model && getenv("MTAPI_CONNECT") != NULL;
	case 14: return model == 1;
	case 257: case 513: case 514: case 769: return model == 1 || model == 2;
	case 515: case 516: case 517: return model == 3;
	}
	return 0;
}

int hsNeedSecNumE(int func)
{
	const char *funcs = getenv("MTAPI_SECFUNC");
	char num[16];
	snprintf(num, sizeof(num), ",%d,", func);
	return getenv("MTAPI_SECNUM") != NULL && (!funcs || strstr(funcs, num));
}

/* 操作の開始: 0 = 開始できない、1 = 結果通知済み、2 = 実行する */
static int begin(int func)
{
	const char *pin = getenv("MTAPI_SECNUM");
	if (!hsCanUseFunctionE(func) || (hsCanUseFunctionE(256) && !connected && func != 256))
		return 0;
	if (hsNeedSecNumE(func) && (secnum != atoi(pin) || seclen != (int)strlen(pin))) {
		post(7, 0, 0);
		return 1;
	}
	if (!phone()) {
		connected = 0;
		post(5, 0, 0);
		return 1;
	}
	return 2;
}

static int copy(const char *src, const char *dst)
{
	char buf[8192];
	size_t n;
	FILE *in = fopen(src, "rb"), *out;
	if (!in)
		return -1;
	out = fopen(dst, "wb");
	if (!out) {
		fclose(in);
		return -1;
	}
	while ((n = fread(buf, 1, sizeof(buf), in)) > 0)
		fwrite(buf, 1, n, out);
	fclose(in);
	return fclose(out);
}

static void date(PFCPDate *d, time_t t)
{
	struct tm tm;
	localtime_r(&t, &tm);
	d->Year = tm.tm_year + 1900;
	d->Month = tm.tm_mon + 1;
	d->Day = tm.tm_mday;
	d->Hour = tm.tm_hour;
	d->Minute = tm.tm_min;
	d->Second = tm.tm_sec;
}

static int nodot(const struct dirent *d)
{
	return d->d_name[0] != '.';
}

/* フォルダ folder の一覧（dirs: 0 = ファイルのみ、1 = 自身とサブフォルダも）、tmpにファイルを複写 */
static int listdir(const char *folder, int dirs, PFCPFileList *list, int num, const char *tmp)
{
	struct dirent **names;
	struct stat st;
	char dir[1024], file[2048];
	int i, pass, count = 0, total;

	snprintf(dir, sizeof(dir), "%s/%s", phone(), folder);
	total = scandir(dir, &names, nodot, alphasort);
	if (total < 0)
		return -1;
	if (dirs && count < num) {
		memset(&list[count], 0, sizeof(PFCPFileList));
		snprintf(list[count++].FolderName, 256, "%s", folder);
	}
	for (pass = !dirs; pass < 2; pass++) {
		for (i = 0; i < total && count < num; i++) {
			PFCPFileList *f = &list[count];
			snprintf(file, sizeof(file), "%s/%s", dir, names[i]->d_name);
			if (stat(file, &st) != 0 || S_ISDIR(st.st_mode) != (pass == 0))
				continue;
			memset(f, 0, sizeof(PFCPFileList));
			if (pass == 0) {
				snprintf(f->FolderName, 256, "%s%s%s", folder, *folder ? "/" : "", names[i]->d_name);
			} else {
				snprintf(f->FileName, 256, "%s", names[i]->d_name);
				snprintf(f->FolderName, 256, "%s", folder);
				snprintf(f->Title, 256, "%s", names[i]->d_name);
				f->FileSize = st.st_size;
				f->Protect = !(st.st_mode & S_IWUSR);
				date(&f->UpdatedDate, st.st_mtime);
				date(&f->CreatedDate, st.st_ctime);
				if (tmp) {
					snprintf(f->LocalFileName, 512, "%s%s", tmp, f->FileName);
					post(0x1011, count + 1, total);
					copy(file, f->LocalFileName);
					post(0x1013, count + 1, total);
				}
			}
			count++;
		}
	}
	for (i = 0; i < total; i++)
		free(names[i]);
	free(names);
	return count;
}

static int getlist(int func, const char *folder, int dirs, PFCPFileList *list, int num, const char *tmp)
{
	int r = begin(func), count;
	if (r != 2)
		return r;
	count = listdir(folder, dirs, list, num, tmp);
	if (count < 0) {
		post(8, 0, 0);
		return 1;
	}
	if (!tmp)
		post(0x1011, count, count);
	post(0, count, 0);
	return 1;
}

/* ファイルごとの転送: func 257 = put、514 = get、769 = delete */
static int transfer(int func, PFCPFileList *list, int num, char **local)
{
	char src[2048], dst[2048];
	unsigned int start = func == 514 ? 0x1011 : 0x1001;
	int i, r = begin(func);
	if (r != 2)
		return r;
	for (i = 0; i < num; i++) {
		post(start, i + 1, num);
		if (func == 257) {
			const char *name;
			unixpath(src, local[i], sizeof(src));
			name = strrchr(src, '/');
			snprintf(dst, sizeof(dst), "%s/%s/%s", phone(), path, name ? name + 1 : src);
			r = copy(src, dst);
		} else {
			snprintf(src, sizeof(src), "%s/%s/%s", phone(), list[i].FolderName, list[i].FileName);
			unixpath(dst, list[i].LocalFileName, sizeof(dst));
			r = func == 514 ? copy(src, dst) : unlink(src);
		}
		if (r != 0) {
			post(8, 0, 0);
			return 1;
		}
		post(start + 2, i + 1, num);
	}
	post(0, num, 0);
	return 1;
}

int mtGetDLLVersion(void)
{
	const char *v = getenv("MTAPI_VERSION");
	return v ? atoi(v) : 920;
}

int mtGetAutoDetectInfo(PFCPPortList *port, PFCPHandsetList *handset)
{
	const char *p = phone(), *m = getenv("MTAPI_MODEL"), *name;
	if (!p)
		return 0;
	name = strrchr(p, '/');
	memset(port, 0, sizeof(*port));
	memset(handset, 0, sizeof(*handset));
	snprintf(port->Name, sizeof(port->Name), "MTAPI stand-in");
	port->PortNum = 1;
	snprintf(handset->Name, sizeof(handset->Name), "%s", name && name[1] ? name + 1 : p);
	snprintf(handset->Code, sizeof(handset->Code), "%s", m ? m : "tree");
	snprintf(handset->Career, sizeof(handset->Career), "Stand-in");
	snprintf(handset->Maker, sizeof(handset->Maker), "Stand-in");
	return 1;
}

int mtSetHandset(PFCPHandsetList *handset)
{
	for (model = 3; model > 0 && strcmp(handset->Code, MODELS[model]) != 0; model--)
		;
	return model != 0;
}

int hsOpen(Window hWnd, unsigned int wmID)
{
	if (!dpy)
		dpy = XOpenDisplay(NULL);
	win = hWnd;
	wm = wmID;
	return dpy != NULL;
}

int hsClose(void)
{
	if (dpy)
		XCloseDisplay(dpy);
	dpy = NULL;
	win = 0;
	connected = 0;
	return 1;
}

int hsSetComState(int port, int speed, int timeout)
{
	return 1;
}

int hsSetSecNumEx(int num, int length)
{
	secnum = num;
	seclen = length;
	return 1;
}

int hsSetTempDirectory(const char *directory)
{
	unixpath(temp, directory, sizeof(temp));
	return 1;
}

int hsSetPath(PFCPFileList *folder)
{
	unixpath(path, folder->FolderName, sizeof(path));
	return 1;
}

int hsOpenConnection(void)
{
	int r = begin(256);
	if (r != 2)
		return r;
	post(0x1000, 1, 1);
	connected = 1;
	post(0, 0, 0);
	return 1;
}

int hsCloseConnection(void)
{
	connected = 0;
	return 1;
}

int hsIsConnect(void)
{
	return hsCanUseFunctionE(256) ? connected : win != 0;
}

int hsIsBusy(void)
{
	return 0;
}

int hsStopGet(void)
{
	return 1;
}

int hsStartGetFileList(PFCPFileList *list, int num)
{
	return getlist(513, model == 1 ? path : "", model == 1, list, num, NULL);
}

int hsStartGetAllPictures(PFCPFileList *list, int num)
{
	return getlist(515, "Pictures", 0, list, num, temp);
}

int hsStartGetAllRingtones(PFCPFileList *list, int num)
{
	return getlist(516, "Ringtones", 0, list, num, temp);
}

int hsStartGetAllMovies(PFCPFileList *list, int num)
{
	return getlist(517, "Movies", 0, list, num, temp);
}

int hsStartGetFiles(PFCPFileList *list, int num)
{
	return transfer(514, list, num, NULL);
}

int hsStartDeleteFiles(PFCPFileList *list, int num)
{
	return transfer(769, list, num, NULL);
}

int hsStartPutFiles(const char *files)
{
	char *buf = strdup(files), *local[2048];
	int num = 0, r;
	for (char *s = strtok(buf, "\n"); s && num < 2048; s = strtok(NULL, "\n"))
		local[num++] = s;
	r = transfer(257, NULL, num, local);
	free(buf);
	return r;
}
