/*
 * A stand-in for Windows' kernel32, used here to run the library and its tests on Linux;
 * not part of the library. Threads are pthreads, files are descriptors, DeviceIoControl
 * is ioctl(2), modules are dlopen(3)ed, and INI files are read and written by iniparser.
 * On failure errno holds the Windows error code, which .NET hands to GetLastWin32Error.
 */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <errno.h>
#include <fcntl.h>
#include <limits.h>
#include <pthread.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/ioctl.h>
#include <unistd.h>
#include <iniparser/iniparser.h>

#define ERROR_INVALID_FUNCTION 1
#define ERROR_FILE_NOT_FOUND 2
#define ERROR_PATH_NOT_FOUND 3
#define ERROR_TOO_MANY_OPEN_FILES 4
#define ERROR_ACCESS_DENIED 5
#define ERROR_INVALID_HANDLE 6
#define ERROR_NOT_ENOUGH_MEMORY 8
#define ERROR_FILE_EXISTS 80
#define ERROR_INVALID_PARAMETER 87
#define ERROR_MOD_NOT_FOUND 126
#define THREAD_PRIORITY_ERROR_RETURN 0x7FFFFFFF
#define CREATE_SUSPENDED 4
#define GENERIC_READ 0x80000000u
#define GENERIC_WRITE 0x40000000u
#define MAX_HANDLES 4096

typedef struct thread_state
{
    pid_t tid;
    int priority;
    int disableBoost;
    int suspended;
    void (*function)(void *);
    void *parameter;
    struct thread_state *next;
} thread_state;

typedef struct
{
    thread_state *thread;
    int fd;
} handle_slot;

static pthread_mutex_t lock = PTHREAD_MUTEX_INITIALIZER;
static pthread_cond_t changed = PTHREAD_COND_INITIALIZER;
static handle_slot handles[MAX_HANDLES];
static int used[MAX_HANDLES];
static thread_state *threads;

static intptr_t fail(int code, intptr_t result)
{
    errno = code;
    return result;
}

/* Takes a free slot for a thread or a descriptor; the handle is the slot's index + 1. */
static intptr_t new_handle(thread_state *thread, int fd)
{
    intptr_t handle = 0;
    pthread_mutex_lock(&lock);
    for (int i = 0; i < MAX_HANDLES && handle == 0; i++)
    {
        if (!used[i])
        {
            used[i] = 1;
            handles[i].thread = thread;
            handles[i].fd = fd;
            handle = i + 1;
        }
    }
    pthread_mutex_unlock(&lock);
    return handle ? handle : fail(ERROR_TOO_MANY_OPEN_FILES, 0);
}

/* The open slot of a handle, or NULL; called with the lock held. */
static handle_slot *find(intptr_t handle)
{
    return handle >= 1 && handle <= MAX_HANDLES && used[handle - 1] ? &handles[handle - 1] : NULL;
}

static thread_state *find_thread(intptr_t handle)
{
    pthread_mutex_lock(&lock);
    handle_slot *slot = find(handle);
    thread_state *thread = slot ? slot->thread : NULL;
    pthread_mutex_unlock(&lock);
    if (thread == NULL)
    {
        errno = ERROR_INVALID_HANDLE;
    }
    return thread;
}

static void *thread_main(void *arg)
{
    thread_state *thread = arg;
    pthread_mutex_lock(&lock);
    thread->tid = gettid();
    pthread_cond_broadcast(&changed);
    while (thread->suspended)
    {
        pthread_cond_wait(&changed, &lock);
    }
    pthread_mutex_unlock(&lock);
    thread->function(thread->parameter);
    return NULL;
}

intptr_t CreateThread(void *security, int stacksize, void (*function)(void *), void *parameter, int creationflags, int *threadId)
{
    pthread_t pthread;
    pthread_attr_t attr;
    thread_state *thread = calloc(1, sizeof *thread);
    thread->function = function;
    thread->parameter = parameter;
    thread->suspended = (creationflags & CREATE_SUSPENDED) != 0;
    pthread_attr_init(&attr);
    pthread_attr_setdetachstate(&attr, PTHREAD_CREATE_DETACHED);
    if (stacksize != 0)
    {
        pthread_attr_setstacksize(&attr, stacksize < PTHREAD_STACK_MIN ? PTHREAD_STACK_MIN : (size_t)stacksize);
    }
    pthread_mutex_lock(&lock);
    int error = pthread_create(&pthread, &attr, thread_main, thread);
    while (error == 0 && thread->tid == 0)
    {
        pthread_cond_wait(&changed, &lock);
    }
    if (error == 0)
    {
        thread->next = threads;
        threads = thread;
    }
    pthread_mutex_unlock(&lock);
    pthread_attr_destroy(&attr);
    if (error != 0)
    {
        free(thread);
        return fail(ERROR_NOT_ENOUGH_MEMORY, 0);
    }
    *threadId = thread->tid;
    return new_handle(thread, -1);
}

intptr_t OpenThread(int desiredAccess, int inherit, int threadId)
{
    thread_state *thread;
    char path[64];
    pthread_mutex_lock(&lock);
    for (thread = threads; thread != NULL && thread->tid != threadId; thread = thread->next)
    {
    }
    snprintf(path, sizeof path, "/proc/self/task/%d", threadId);
    if (thread == NULL && threadId > 0 && access(path, F_OK) == 0)
    {
        thread = calloc(1, sizeof *thread);
        thread->tid = threadId;
        thread->next = threads;
        threads = thread;
    }
    pthread_mutex_unlock(&lock);
    return thread ? new_handle(thread, -1) : fail(ERROR_INVALID_PARAMETER, 0);
}

int GetThreadPriority(intptr_t handle)
{
    thread_state *thread = find_thread(handle);
    return thread ? thread->priority : THREAD_PRIORITY_ERROR_RETURN;
}

int SetThreadPriority(intptr_t handle, int priority)
{
    thread_state *thread = find_thread(handle);
    if (thread)
    {
        thread->priority = priority;
    }
    return thread != NULL;
}

int SetThreadPriorityBoost(intptr_t handle, int disablePriorityBoost)
{
    thread_state *thread = find_thread(handle);
    if (thread)
    {
        thread->disableBoost = disablePriorityBoost != 0;
    }
    return thread != NULL;
}

int GetThreadPriorityBoost(intptr_t handle, int *disablePriorityBoost)
{
    thread_state *thread = find_thread(handle);
    if (thread)
    {
        *disablePriorityBoost = thread->disableBoost;
    }
    return thread != NULL;
}

int ResumeThread(intptr_t handle)
{
    thread_state *thread = find_thread(handle);
    if (thread == NULL)
    {
        return -1;
    }
    pthread_mutex_lock(&lock);
    int previous = thread->suspended;
    thread->suspended = 0;
    pthread_cond_broadcast(&changed);
    pthread_mutex_unlock(&lock);
    return previous;
}

intptr_t CreateFile(const char *name, int access, int share, void *security, int mode, int attributes, void *template)
{
    static const int dispositions[] = { 0, O_CREAT | O_EXCL, O_CREAT | O_TRUNC, 0, O_CREAT, O_TRUNC };
    unsigned int rights = (unsigned int)access & (GENERIC_READ | GENERIC_WRITE);
    if (mode < 1 || mode > 5)
    {
        return fail(ERROR_INVALID_PARAMETER, -1);
    }
    int flags = rights == (GENERIC_READ | GENERIC_WRITE) ? O_RDWR : rights == GENERIC_WRITE ? O_WRONLY : O_RDONLY;
    int fd = open(name, flags | dispositions[mode], 0666);
    if (fd < 0)
    {
        return fail(errno == ENOENT ? ERROR_FILE_NOT_FOUND : errno == EEXIST ? ERROR_FILE_EXISTS : ERROR_ACCESS_DENIED, -1);
    }
    intptr_t handle = new_handle(NULL, fd);
    if (handle == 0)
    {
        close(fd);
        return -1;
    }
    return handle;
}

int DeviceIoControl(intptr_t device, int controlCode, void *input, int inputSize, void *output, int outputSize, int *influenced, void *overlapped)
{
    pthread_mutex_lock(&lock);
    handle_slot *slot = find(device);
    int fd = slot && slot->thread == NULL ? slot->fd : -1;
    pthread_mutex_unlock(&lock);
    if (fd < 0)
    {
        return fail(ERROR_INVALID_HANDLE, 0);
    }
    void *argument = input;
    if (output != NULL && outputSize > 0)
    {
        if (input != NULL && inputSize > 0)
        {
            memcpy(output, input, inputSize < outputSize ? inputSize : outputSize);
        }
        argument = output;
    }
    if (ioctl(fd, (unsigned long)(unsigned int)controlCode, argument) < 0)
    {
        return fail(ERROR_INVALID_FUNCTION, 0);
    }
    *influenced = outputSize;
    return 1;
}

int CloseHandle(intptr_t handle)
{
    pthread_mutex_lock(&lock);
    handle_slot *slot = find(handle);
    if (slot)
    {
        if (slot->thread == NULL)
        {
            close(slot->fd);
        }
        used[handle - 1] = 0;
    }
    pthread_mutex_unlock(&lock);
    return slot ? 1 : fail(ERROR_INVALID_HANDLE, 0);
}

intptr_t LoadLibrary(const char *dll)
{
    void *module = dlopen(dll, RTLD_NOW);
    return module ? (intptr_t)module : fail(ERROR_MOD_NOT_FOUND, 0);
}

intptr_t GetModuleHandle(const char *dll)
{
    void *module = dlopen(dll, RTLD_NOW | RTLD_NOLOAD);
    if (module == NULL)
    {
        return fail(ERROR_MOD_NOT_FOUND, 0);
    }
    dlclose(module);
    return (intptr_t)module;
}

int FreeLibrary(intptr_t dll)
{
    return dlclose((void *)dll) == 0;
}

/* "section" or "section:key", as iniparser names its entries; it matches them without regard to case. */
static const char *entry_name(char *entry, size_t size, const char *section, const char *key)
{
    snprintf(entry, size, key ? "%s:%s" : "%s", section, key);
    return entry;
}

static dictionary *load_ini(const char *filename)
{
    return access(filename, F_OK) == 0 ? iniparser_load(filename) : dictionary_new(0);
}

int WritePrivateProfileString(const char *section, const char *key, const char *value, const char *filename)
{
    char name[1024];
    dictionary *ini = load_ini(filename);
    if (ini == NULL)
    {
        return fail(ERROR_ACCESS_DENIED, 0);
    }
    if (key == NULL)
    {
        int count = iniparser_getsecnkeys(ini, entry_name(name, sizeof name, section, NULL));
        const char **keys = calloc(count + 1, sizeof *keys);
        iniparser_getseckeys(ini, name, keys);
        for (int i = 0; i < count; i++)
        {
            iniparser_unset(ini, keys[i]);
        }
        free(keys);
        iniparser_unset(ini, name);
    }
    else if (value == NULL)
    {
        iniparser_unset(ini, entry_name(name, sizeof name, section, key));
    }
    else
    {
        if (!iniparser_find_entry(ini, entry_name(name, sizeof name, section, NULL)))
        {
            iniparser_set(ini, name, NULL);
        }
        iniparser_set(ini, entry_name(name, sizeof name, section, key), value);
    }
    FILE *file = fopen(filename, "w");
    int error = file ? 0 : errno == ENOENT ? ERROR_PATH_NOT_FOUND : ERROR_ACCESS_DENIED;
    if (file != NULL)
    {
        iniparser_dump_ini(ini, file);
        fclose(file);
    }
    iniparser_freedict(ini);
    return file ? 1 : fail(error, 0);
}

int GetPrivateProfileString(const char *section, const char *key, const char *defaultValue, char *value, int size, const char *filename)
{
    char name[1024];
    dictionary *ini = section && key && access(filename, F_OK) == 0 ? iniparser_load(filename) : NULL;
    const char *found = ini ? iniparser_getstring(ini, entry_name(name, sizeof name, section, key), NULL) : NULL;
    const char *text = found ? found : defaultValue ? defaultValue : "";
    int count = 0;
    if (size > 0)
    {
        count = strlen(text) < (size_t)size ? (int)strlen(text) : size - 1;
        memcpy(value, text, count);
        value[count] = '\0';
    }
    if (ini)
    {
        iniparser_freedict(ini);
    }
    return count;
}
