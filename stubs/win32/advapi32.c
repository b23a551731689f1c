/* Stand-in for advapi32's service control handler calls (Windows service control manager). */
/* Registers a service's handler under a handle and records the status the service reports; the
   service manager's controls are the OS's. */
#include <stdint.h>
#include <string.h>

#define MAX_SERVICES 64

typedef int (*handler_ex)(int control, void *event_type, void *event_data, void *context);
typedef struct { int type, state, controls_accepted, exit_code, specific_exit_code, check_point, wait_hint; } service_status;

static struct { int used; char name[256]; handler_ex handler; void *context; service_status status; } services[MAX_SERVICES];

void *RegisterServiceCtrlHandlerEx(const char *name, handler_ex handler, void *context)
{
    if (!name || !handler) return NULL;
    for (intptr_t i = 1; i < MAX_SERVICES; i++)
        if (!services[i].used || !strcmp(services[i].name, name)) {
            services[i].used = 1;
            strncpy(services[i].name, name, sizeof services[i].name - 1);
            services[i].handler = handler;
            services[i].context = context;
            return (void *)i;
        }
    return NULL;
}

int SetServiceStatus(intptr_t handle, const service_status *status)
{
    if (handle <= 0 || handle >= MAX_SERVICES || !services[handle].used || !status) return 0;
    services[handle].status = *status;
    return 1;
}
