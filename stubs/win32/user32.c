/* Stand-in for User32's power-setting notification registration (Windows user interface API). */
/* Keeps each registration (recipient, setting, flags) and hands back its handle; the broadcasts
   themselves are the OS's. */
#include <stdint.h>
#include <string.h>

#define MAX_REGISTRATIONS 256

static struct { int used; void *recipient; unsigned char setting[16]; int flags; } registrations[MAX_REGISTRATIONS];

void *RegisterPowerSettingNotification(void *recipient, const unsigned char *setting, int flags)
{
    for (intptr_t i = 1; i < MAX_REGISTRATIONS; i++)
        if (!registrations[i].used) {
            registrations[i].used = 1;
            registrations[i].recipient = recipient;
            memcpy(registrations[i].setting, setting, 16);
            registrations[i].flags = flags;
            return (void *)i;
        }
    return NULL;
}

int UnregisterPowerSettingNotification(void *handle)
{
    intptr_t i = (intptr_t)handle;
    if (i <= 0 || i >= MAX_REGISTRATIONS || !registrations[i].used) return 0;
    registrations[i].used = 0;
    return 1;
}
