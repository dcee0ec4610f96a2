/*
 * Stand-in for the pinpad terminal's native libraries, PCLWin32Wrapper.dll and PCLService.dll:
 * a device's library that can't be had here. It is not the terminal's code; it stands for one
 * terminal that may be plugged in, so that the service runs.
 *   PCLSTUB_COMPANION  name of the companion that is plugged in (such as COM3); unset: none
 *   PCLSTUB_DELAY_MS   how long each transaction takes at the pinpad
 * Built as one shared library, PCLService.dll, with PCLWin32Wrapper.dll a symbolic link to it,
 * so that both names share this one terminal's state.
 */
#include <errno.h>
#include <stdint.h>
#include <stdlib.h>
#include <string.h>
#include <time.h>

#define SERIAL_NUMBER  0x00A1B2C3u
#define PRODUCT_NUMBER 0x00000E31u

static int opened;
static char activated[64];
static char request_object[1], response_object[1];

static const char *plugged(void)
{
    const char *name = getenv("PCLSTUB_COMPANION");
    return name ? name : "";
}

/* the terminal answers while its link is open and the activated companion is plugged in */
static int active(void)
{
    return opened && activated[0] && strcmp(activated, plugged()) == 0;
}

/* LPWStr under Mono: 16-bit UTF-16 */
static void to_wide(uint16_t *out, const char *in)
{
    while ((*out++ = (unsigned char)*in++))
        ;
}

static void from_wide(char *out, const uint16_t *in, size_t size)
{
    size_t i = 0;
    while (in[i] && i + 1 < size) {
        out[i] = (char)in[i];
        i++;
    }
    out[i] = 0;
}

/* PCLWin32Wrapper.dll */

int InitPCL(void)
{
    opened = 1;
    return 1;
}

int ClosePCL(void)
{
    opened = 0;
    return 1;
}

int ConnectedDevices(uint16_t *devices)
{
    to_wide(devices, plugged());
    return plugged()[0] != 0;
}

int ActivateIfExist(const uint16_t *what_to_be, uint16_t *activated_name)
{
    char wanted[sizeof activated];
    from_wide(wanted, what_to_be, sizeof wanted);
    to_wide(activated_name, plugged());
    activated[0] = 0;
    if (!plugged()[0] || strcmp(wanted, plugged()) != 0)
        return 0;
    strcpy(activated, wanted);
    return 1;
}

/* PCLService.dll */

void *create_itransactionin(void)
{
    return request_object;
}

void *create_itransactionout(void)
{
    return response_object;
}

int getTerminalInfo(uint32_t *serial_number, uint32_t *product_number)
{
    if (!active())
        return 0;
    *serial_number = SERIAL_NUMBER;
    *product_number = PRODUCT_NUMBER;
    return 1;
}

int inputSimul(const char *keys)
{
    return active() && keys[0] != 0;
}

int doTransactionEx(void *request, void *response, uint16_t application_number,
                    const char *in_buffer, uint32_t in_buffer_size,
                    char *out_buffer, uint64_t *out_buffer_size)
{
    const char *delay = getenv("PCLSTUB_DELAY_MS");
    const char *command, *end;

    /* the runtime's collector signals every thread; the pinpad goes on waiting */
    long ms = delay ? atol(delay) : 0;
    struct timespec wait = { ms / 1000, ms % 1000 * 1000000L };
    while (nanosleep(&wait, &wait) == -1 && errno == EINTR)
        ;
    if (!active() || !(command = strstr(in_buffer, "<Command>")))
        return 0;
    command += strlen("<Command>");
    if (!(end = strstr(command, "</Command>")))
        return 0;
    /* laid out as Utils.CheckOutput lays out its answers */
    strcpy(out_buffer, "<Response>\r\n   <Command>");
    strncat(out_buffer, command, end - command);
    strcat(out_buffer, "</Command>\r\n   <ResultCode>0</ResultCode>\r\n</Response>");
    *out_buffer_size = strlen(out_buffer);
    return 1;
}
