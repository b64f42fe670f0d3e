/* STAND-IN for the USB radio library R1klib.dll, not the project's logic: only the functions that
 * USBdeBus calls. Each radio id is one TCP connection to the terminal stand-in's raw port
 * 127.0.0.1:2101, so what is sent over the radio reaches the stand-in's bus. 0 means success.
 * Mono loads it as libR1klib.so from LD_LIBRARY_PATH. */
#include <arpa/inet.h>
#include <netinet/in.h>
#include <stdint.h>
#include <sys/ioctl.h>
#include <sys/socket.h>
#include <unistd.h>

#define RADIOS 32
#define RADIO_PACKET 255
#define STANDIN_PORT 2101

/* socket of each open radio plus one; 0 while the radio is closed */
static int radios[RADIOS];

static int radio(uint32_t id)
{
    return id < RADIOS ? radios[id] - 1 : -1;
}

int R1kLib_Init(void)
{
    return 0;
}

int R1kLib_CloseRadioId(uint32_t id)
{
    if (radio(id) < 0)
        return -1;
    close(radio(id));
    radios[id] = 0;
    return 0;
}

int R1kLib_Close(void)
{
    for (uint32_t id = 0; id < RADIOS; id++)
        R1kLib_CloseRadioId(id);
    return 0;
}

int R1kLib_OpenRadioId(uint32_t id)
{
    struct sockaddr_in standin = { 0 };
    int fd;

    if (id >= RADIOS)
        return -1;
    if (radio(id) >= 0)
        return 0;
    fd = socket(AF_INET, SOCK_STREAM, 0);
    standin.sin_family = AF_INET;
    standin.sin_port = htons(STANDIN_PORT);
    standin.sin_addr.s_addr = htonl(INADDR_LOOPBACK);
    if (fd < 0 || connect(fd, (struct sockaddr *)&standin, sizeof standin) != 0) {
        if (fd >= 0)
            close(fd);
        return -1;
    }
    radios[id] = fd + 1;
    return 0;
}

int R1kLib_SetRegisterId(uint32_t id, uint32_t key, uint32_t val)
{
    (void)key;
    (void)val;
    return radio(id) < 0 ? -1 : 0;
}

int R1kLib_SendDataId(uint32_t id, const uint8_t *buf, uint32_t length)
{
    uint32_t sent = 0;

    if (radio(id) < 0)
        return -1;
    while (sent < length) {
        ssize_t n = send(radio(id), buf + sent, length - sent, MSG_NOSIGNAL);
        if (n <= 0)
            return -1;
        sent += (uint32_t)n;
    }
    return 0;
}

/* what has arrived, at most one radio packet */
int R1kLib_NewDataAvailableId(uint32_t id, uint32_t *length)
{
    int available = 0;

    if (radio(id) < 0 || ioctl(radio(id), FIONREAD, &available) != 0)
        return -1;
    *length = available > RADIO_PACKET ? RADIO_PACKET : (uint32_t)available;
    return 0;
}

int R1kLib_ReceiveDataId(uint32_t id, uint8_t *buf, uint32_t length)
{
    uint32_t received = 0;

    if (radio(id) < 0)
        return -1;
    while (received < length) {
        ssize_t n = recv(radio(id), buf + received, length - received, 0);
        if (n <= 0)
            return -1;
        received += (uint32_t)n;
    }
    return 0;
}
