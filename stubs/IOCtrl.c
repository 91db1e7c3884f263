/*
 * Stand-in for the printer maker's IOCtrl.dll SDK, for running on Linux (Mono loads it
 * as libIOCtrl.so). Only the functions that src/IOCtrl.cs calls, doing real I/O:
 * COM opens the file COMn in IOCTRL_COM_DIR (a tty or pty link there stands for the port),
 * USB opens IOCTRL_USB (/dev/usb/lp0 when unset), Net connects by TCP.
 * A handle is the open file descriptor; failure returns -1.
 */
#include <errno.h>
#include <fcntl.h>
#include <netdb.h>
#include <poll.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/socket.h>
#include <termios.h>
#include <unistd.h>

static int WriteAll(int fd, const unsigned char *buf, int size)
{
    int done = 0;
    while (done < size)
    {
        ssize_t n = write(fd, buf + done, size - done);
        if (n < 0 && errno != EINTR) { return -1; }
        if (n > 0) { done += n; }
    }
    return done;
}

/* Nothing needs setting up on Linux. */
int InitNetSev(void)
{
    return 0;
}

/* name is "COMn", or "\\.\COMn" from 10 up. */
int OpenComA(const char *name, int baudRate)
{
    char path[4096];
    const char *dir = getenv("IOCTRL_COM_DIR");
    struct termios tio;
    int fd;
    if (strncmp(name, "\\\\.\\", 4) == 0) { name += 4; }
    snprintf(path, sizeof path, "%s/%s", dir ? dir : ".", name);
    fd = open(path, O_RDWR | O_NOCTTY);
    if (fd >= 0 && isatty(fd))
    {
        /* glibc's cfsetspeed takes the baud rate as a plain number too */
        if (tcgetattr(fd, &tio) != 0 || cfsetspeed(&tio, baudRate) != 0) { close(fd); return -1; }
        cfmakeraw(&tio);
        if (tcsetattr(fd, TCSANOW, &tio) != 0) { close(fd); return -1; }
    }
    return fd;
}

int WriteCom(int hCom, const unsigned char *sendBuffer, int bufferSize)
{
    return WriteAll(hCom, sendBuffer, bufferSize);
}

int CloseCom(int hCom)
{
    return close(hCom);
}

int OpenUsb(void)
{
    const char *path = getenv("IOCTRL_USB");
    return open(path ? path : "/dev/usb/lp0", O_WRONLY | O_CREAT | O_APPEND, 0644);
}

int WriteUsb(int hUsb, const unsigned char *sendBuffer, int bufferSize)
{
    return WriteAll(hUsb, sendBuffer, bufferSize);
}

int CloseUsb(int hUsb)
{
    return close(hUsb);
}

/* ip is the address as zero-terminated ASCII. */
int ConnectNetPortByIp(const char *ip, int port, int timeout)
{
    char service[12];
    struct addrinfo hints = { 0 }, *ai;
    struct pollfd pfd;
    int fd, err = 0;
    socklen_t errLen = sizeof err;
    snprintf(service, sizeof service, "%d", port);
    hints.ai_flags = AI_NUMERICHOST | AI_NUMERICSERV;
    hints.ai_socktype = SOCK_STREAM;
    if (getaddrinfo(ip, service, &hints, &ai) != 0) { return -1; }
    fd = socket(ai->ai_family, SOCK_STREAM, 0);
    if (fd >= 0)
    {
        /* connect without blocking, then wait at most timeout ms for it to finish */
        fcntl(fd, F_SETFL, O_NONBLOCK);
        if (connect(fd, ai->ai_addr, ai->ai_addrlen) != 0)
        {
            pfd.fd = fd;
            pfd.events = POLLOUT;
            if (errno != EINPROGRESS || poll(&pfd, 1, timeout) != 1
                || getsockopt(fd, SOL_SOCKET, SO_ERROR, &err, &errLen) != 0 || err != 0)
            {
                close(fd);
                fd = -1;
            }
        }
        if (fd >= 0) { fcntl(fd, F_SETFL, 0); }
    }
    freeaddrinfo(ai);
    return fd;
}

int WriteToNetPort(int fs, const unsigned char *sendBuf, int sendBufSize)
{
    return WriteAll(fs, sendBuf, sendBufSize);
}

int CloseNetPor(int fs)
{
    return close(fs);
}
