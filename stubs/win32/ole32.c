/* Stand-in for the COM runtime (ole32): CoCreateInstance of the application activation manager and
 * the package debug settings, over a small table of activated apps and their packages' states. */
#include <stdint.h>
#include <stdio.h>
#include <string.h>
#include <unistd.h>

typedef int32_t HRESULT;
typedef uint16_t WCHAR;
typedef struct { uint32_t d1; uint16_t d2, d3; uint8_t d4[8]; } GUID;

#define S_OK 0
#define E_NOINTERFACE ((HRESULT)0x80004002)
#define E_NOTIMPL ((HRESULT)0x80004001)
#define E_OUTOFMEMORY ((HRESULT)0x8007000E)
#define REGDB_E_CLASSNOTREG ((HRESULT)0x80040154)
#define PES_UNKNOWN 0
#define PES_RUNNING 1

static const GUID IID_IUnknown = { 0x00000000, 0x0000, 0x0000, { 0xC0, 0, 0, 0, 0, 0, 0, 0x46 } };
static const GUID CLSID_ApplicationActivationManager = { 0x45BA127D, 0x10A8, 0x46EA, { 0x8A, 0xB7, 0x56, 0xEA, 0x90, 0x78, 0x94, 0x3C } };
static const GUID IID_IApplicationActivationManager = { 0x2e941141, 0x7f97, 0x4756, { 0xba, 0x1d, 0x9d, 0xec, 0xde, 0x89, 0x4a, 0x3d } };
static const GUID CLSID_PackageDebugSettings = { 0xB1AEC16F, 0x2383, 0x4852, { 0xB0, 0xE9, 0x8F, 0x0B, 0x1D, 0xC6, 0x6B, 0x4D } };
static const GUID IID_IPackageDebugSettings = { 0xF27C3930, 0x8029, 0x4AD1, { 0x94, 0xE3, 0x3D, 0xBA, 0x41, 0x78, 0x10, 0xC1 } };

/* A COM object: its vtable pointer first, as every caller expects. */
typedef struct { void **vtbl; const GUID *iid; } Object;

/* IPackageExecutionStateChangeNotification as the caller hands it in. */
typedef struct Notification Notification;
typedef struct {
    HRESULT (*QueryInterface)(Notification *, const GUID *, void **);
    uint32_t (*AddRef)(Notification *);
    uint32_t (*Release)(Notification *);
    HRESULT (*OnStateChanged)(Notification *, const WCHAR *, int32_t);
} NotificationVtbl;
struct Notification { NotificationVtbl *vtbl; };

#define MAX_ENTRIES 16
#define NAME_LEN 256

/* Activated apps, by package family name ("Name_PublisherId"). */
static char runningFamilies[MAX_ENTRIES][NAME_LEN];
static int runningCount;

/* Registered notifications: the package full name each one follows. */
static struct { char packageFullName[NAME_LEN]; Notification *notification; } registrations[MAX_ENTRIES];
static int registrationCount;

static void toAscii(const WCHAR *text, char *out, size_t size)
{
    size_t i = 0;
    for (; text && text[i] && i + 1 < size; i++)
        out[i] = (char)text[i];
    out[i] = 0;
}

/* "Name_Version_Arch_ResourceId_PublisherId" gives "Name_PublisherId". */
static void familyOfFullName(const char *fullName, char *family, size_t size)
{
    const char *firstSeparator = strchr(fullName, '_');
    const char *lastSeparator = strrchr(fullName, '_');
    if (!firstSeparator) {
        snprintf(family, size, "%s", fullName);
        return;
    }
    snprintf(family, size, "%.*s%s", (int)(firstSeparator - fullName), fullName, lastSeparator);
}

static int isRunning(const char *family)
{
    for (int i = 0; i < runningCount; i++)
        if (strcmp(runningFamilies[i], family) == 0)
            return 1;
    return 0;
}

static HRESULT queryInterface(Object *self, const GUID *iid, void **object)
{
    if (memcmp(iid, &IID_IUnknown, sizeof(GUID)) != 0 && memcmp(iid, self->iid, sizeof(GUID)) != 0) {
        *object = NULL;
        return E_NOINTERFACE;
    }
    *object = self;
    return S_OK;
}

/* Both objects are process-wide singletons, so reference counts never free them. */
static uint32_t addRef(Object *self) { return 1; }
static uint32_t release(Object *self) { return 1; }

static HRESULT notImplemented(void) { return E_NOTIMPL; }

/* IApplicationActivationManager::ActivateApplication: records the app as launched and running, and
 * reports the new state to whoever follows a package of its family. */
static HRESULT activateApplication(Object *self, const WCHAR *appUserModelId, const WCHAR *arguments, int32_t options, uint32_t *processId)
{
    char family[NAME_LEN], packageFamily[NAME_LEN];
    toAscii(appUserModelId, family, sizeof(family));
    char *application = strchr(family, '!');
    if (application)
        *application = 0;
    fprintf(stderr, "ole32 stand-in: activated %s (options 0x%x)\n", family, options);
    if (!isRunning(family)) {
        if (runningCount == MAX_ENTRIES)
            return E_OUTOFMEMORY;
        snprintf(runningFamilies[runningCount++], NAME_LEN, "%s", family);
    }
    *processId = (uint32_t)getpid();
    for (int i = 0; i < registrationCount; i++) {
        familyOfFullName(registrations[i].packageFullName, packageFamily, sizeof(packageFamily));
        if (strcmp(packageFamily, family) == 0) {
            WCHAR name[NAME_LEN];
            size_t j = 0;
            for (; registrations[i].packageFullName[j]; j++)
                name[j] = (WCHAR)registrations[i].packageFullName[j];
            name[j] = 0;
            registrations[i].notification->vtbl->OnStateChanged(registrations[i].notification, name, PES_RUNNING);
        }
    }
    return S_OK;
}

/* IPackageDebugSettings::GetPackageExecutionState */
static HRESULT getPackageExecutionState(Object *self, const WCHAR *packageFullName, int32_t *state)
{
    char fullName[NAME_LEN], family[NAME_LEN];
    toAscii(packageFullName, fullName, sizeof(fullName));
    familyOfFullName(fullName, family, sizeof(family));
    *state = isRunning(family) ? PES_RUNNING : PES_UNKNOWN;
    return S_OK;
}

/* IPackageDebugSettings::RegisterForPackageStateChanges */
static HRESULT registerForPackageStateChanges(Object *self, const WCHAR *packageFullName, Notification *notification, uint32_t *cookie)
{
    if (registrationCount == MAX_ENTRIES)
        return E_OUTOFMEMORY;
    toAscii(packageFullName, registrations[registrationCount].packageFullName, NAME_LEN);
    notification->vtbl->AddRef(notification);
    registrations[registrationCount].notification = notification;
    *cookie = (uint32_t)++registrationCount;
    return S_OK;
}

/* IPackageDebugSettings::UnregisterForPackageStateChanges */
static HRESULT unregisterForPackageStateChanges(Object *self, uint32_t cookie)
{
    if (cookie == 0 || cookie > (uint32_t)registrationCount || !registrations[cookie - 1].notification)
        return E_NOTIMPL;
    registrations[cookie - 1].notification->vtbl->Release(registrations[cookie - 1].notification);
    registrations[cookie - 1].notification = NULL;
    registrations[cookie - 1].packageFullName[0] = 0;
    return S_OK;
}

static void *activationManagerVtbl[] = {
    queryInterface, addRef, release,
    activateApplication, notImplemented /* ActivateForFile */, notImplemented /* ActivateForProtocol */
};

/* Slots 4 to 15 come before the three that are served, in the interface's order. */
static void *packageDebugSettingsVtbl[] = {
    queryInterface, addRef, release,
    notImplemented, notImplemented, notImplemented, notImplemented, notImplemented, notImplemented,
    notImplemented, notImplemented, notImplemented, notImplemented, notImplemented, notImplemented,
    getPackageExecutionState, registerForPackageStateChanges, unregisterForPackageStateChanges
};

static Object activationManager = { activationManagerVtbl, &IID_IApplicationActivationManager };
static Object packageDebugSettings = { packageDebugSettingsVtbl, &IID_IPackageDebugSettings };

HRESULT CoCreateInstance(const GUID *classId, void *outer, uint32_t context, const GUID *iid, void **object)
{
    if (memcmp(classId, &CLSID_ApplicationActivationManager, sizeof(GUID)) == 0)
        return queryInterface(&activationManager, iid, object);
    if (memcmp(classId, &CLSID_PackageDebugSettings, sizeof(GUID)) == 0)
        return queryInterface(&packageDebugSettings, iid, object);
    *object = NULL;
    return REGDB_E_CLASSNOTREG;
}
