/* Stand-in for FTDI's libMPSSE-I2C with an FTDI adapter (vendor code and hardware these machines
   lack): the entry points FTDI_I2C calls, channel 0 the only adapter, the module (module.c) at
   address 0x65. Preloaded (LD_PRELOAD), it also lets the modem-line ioctls succeed on a pty, which
   Mono's SerialPort needs to open the serial stand-in. */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <stdarg.h>
#include <stdint.h>
#include <string.h>
#include <sys/ioctl.h>
#include <sys/stat.h>
#include <sys/sysmacros.h>
#include "module.h"

typedef uint32_t FT_STATUS;
typedef void *FT_HANDLE;

#define FT_OK 0
#define FT_INVALID_HANDLE 1
#define FT_DEVICE_NOT_FOUND 2
#define MODULE_ADDRESS 0x65

typedef struct {
    uint32_t ClockRate;
    uint8_t LatencyTimer;
    uint32_t Options;
} ChannelConfig;

static int channel_open;

FT_STATUS I2C_OpenChannel(uint32_t index, FT_HANDLE *handle)
{
    if (index != 0)
        return FT_DEVICE_NOT_FOUND;
    channel_open = 1;
    *handle = &channel_open;
    return FT_OK;
}

FT_STATUS I2C_InitChannel(FT_HANDLE handle, ChannelConfig *config)
{
    return handle == &channel_open && channel_open && config ? FT_OK : FT_INVALID_HANDLE;
}

FT_STATUS I2C_CloseChannel(FT_HANDLE handle)
{
    if (handle != &channel_open || !channel_open)
        return FT_INVALID_HANDLE;
    channel_open = 0;
    return FT_OK;
}

static FT_STATUS check(FT_HANDLE handle, uint32_t deviceAddress, uint32_t *sizeTransfered)
{
    *sizeTransfered = 0;
    if (handle != &channel_open || !channel_open)
        return FT_INVALID_HANDLE;
    return deviceAddress == MODULE_ADDRESS ? FT_OK : FT_DEVICE_NOT_FOUND;
}

FT_STATUS I2C_DeviceWrite(FT_HANDLE handle, uint32_t deviceAddress, uint32_t sizeToTransfer,
                          uint8_t *buffer, uint32_t *sizeTransfered, uint32_t options)
{
    (void)options;
    FT_STATUS status = check(handle, deviceAddress, sizeTransfered);
    if (status != FT_OK)
        return status;
    module_feed(buffer, sizeToTransfer);
    *sizeTransfered = sizeToTransfer;
    return FT_OK;
}

FT_STATUS I2C_DeviceRead(FT_HANDLE handle, uint32_t deviceAddress, uint32_t sizeToTransfer,
                         uint8_t *buffer, uint32_t *sizeTransfered, uint32_t options)
{
    (void)options;
    FT_STATUS status = check(handle, deviceAddress, sizeTransfered);
    if (status != FT_OK)
        return status;
    /* With nothing queued the module reads as a receiver waiting for a transfer: 'C'. */
    size_t taken = module_take(buffer, sizeToTransfer);
    memset(buffer + taken, 'C', sizeToTransfer - taken);
    *sizeTransfered = sizeToTransfer;
    return FT_OK;
}

int ioctl(int fd, unsigned long request, ...)
{
    static int (*real_ioctl)(int, unsigned long, ...);
    va_list args;
    va_start(args, request);
    void *arg = va_arg(args, void *);
    va_end(args);
    if (request == TIOCMGET || request == TIOCMSET || request == TIOCMBIS || request == TIOCMBIC) {
        struct stat st;
        /* pty slaves have the major numbers 136 to 143 */
        if (fstat(fd, &st) == 0 && S_ISCHR(st.st_mode) && major(st.st_rdev) >= 136 && major(st.st_rdev) <= 143) {
            if (request == TIOCMGET)
                *(int *)arg = 0;
            return 0;
        }
    }
    if (!real_ioctl)
        real_ioctl = (int (*)(int, unsigned long, ...))dlsym(RTLD_NEXT, "ioctl");
    return real_ioctl(fd, request, arg);
}
