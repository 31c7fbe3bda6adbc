// Stand-in for Windows' user32 hook calls and kernel32's GetCurrentThreadId: a fixed hook table; the Word stand-in delivers mouse messages through DeliverMouseMessage.
#define _GNU_SOURCE
#include <stdint.h>
#include <pthread.h>
#include <unistd.h>
#include <sys/syscall.h>

#define WH_MOUSE 7
#define HC_ACTION 0
#define MAX_HOOKS 64

typedef intptr_t (*HookProc)(int nCode, intptr_t wParam, intptr_t lParam);

// MOUSEHOOKSTRUCTEX as Windows lays it out (natural alignment).
typedef struct
{
    struct
    {
        int x;
        int y;
    } pt;
    intptr_t hwnd;
    unsigned int wHitTestCode;
    uintptr_t dwExtraInfo;
    unsigned int mouseData;
} MouseHookStructEx;

typedef struct
{
    int used;
    int idHook;
    unsigned int threadId;
    unsigned long order;
    HookProc proc;
} Hook;

static Hook hooks[MAX_HOOKS];
static unsigned long installCount = 0;
static pthread_mutex_t hooksLock = PTHREAD_MUTEX_INITIALIZER;

int GetCurrentThreadId(void)
{
    return (int)syscall(SYS_gettid);
}

// Returns index+1 as the handle, or 0 when the table is full.
intptr_t SetWindowsHookEx(int idHook, HookProc lpfn, void *hMod, unsigned int dwThreadId)
{
    intptr_t handle = 0;
    (void)hMod;
    if (lpfn == NULL)
    {
        return 0;
    }
    pthread_mutex_lock(&hooksLock);
    for (int i = 0; i < MAX_HOOKS; i++)
    {
        if (!hooks[i].used)
        {
            hooks[i].used = 1;
            hooks[i].idHook = idHook;
            hooks[i].threadId = dwThreadId;
            hooks[i].order = ++installCount;
            hooks[i].proc = lpfn;
            handle = i + 1;
            break;
        }
    }
    pthread_mutex_unlock(&hooksLock);
    return handle;
}

int UnhookWindowsHookEx(intptr_t hhk)
{
    int done = 0;
    pthread_mutex_lock(&hooksLock);
    if (hhk >= 1 && hhk <= MAX_HOOKS && hooks[hhk - 1].used)
    {
        hooks[hhk - 1].used = 0;
        hooks[hhk - 1].proc = NULL;
        done = 1;
    }
    pthread_mutex_unlock(&hooksLock);
    return done;
}

// DeliverMouseMessage already calls every hook, so there is no next one to call.
intptr_t CallNextHookEx(intptr_t hhk, int nCode, intptr_t wParam, intptr_t lParam)
{
    (void)hhk;
    (void)nCode;
    (void)wParam;
    (void)lParam;
    return 0;
}

// Calls the calling thread's WH_MOUSE hooks, most recently installed first; returns how many were called.
int DeliverMouseMessage(unsigned int message, int x, int y)
{
    Hook chain[MAX_HOOKS];
    int count = 0;
    unsigned int threadId = (unsigned int)GetCurrentThreadId();
    MouseHookStructEx info = { { x, y }, 0, 0, 0, 0 };

    // Copy the chain first: a hook may unhook itself while it runs.
    pthread_mutex_lock(&hooksLock);
    for (int i = 0; i < MAX_HOOKS; i++)
    {
        if (hooks[i].used && hooks[i].idHook == WH_MOUSE && hooks[i].threadId == threadId)
        {
            int j = count++;
            while (j > 0 && chain[j - 1].order < hooks[i].order)
            {
                chain[j] = chain[j - 1];
                j--;
            }
            chain[j] = hooks[i];
        }
    }
    pthread_mutex_unlock(&hooksLock);

    for (int i = 0; i < count; i++)
    {
        chain[i].proc(HC_ACTION, (intptr_t)message, (intptr_t)&info);
    }
    return count;
}
