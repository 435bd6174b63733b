/* Stand-in for the head's USB HID controller: a pseudo-terminal that answers HID's 11-byte reports.
   Prints the path to open as its first line, then a line for each report that changes it. */
#define _GNU_SOURCE
#include <fcntl.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <termios.h>
#include <unistd.h>

#define REPORT_LENGTH 11

int main(void)
{
    unsigned char report[REPORT_LENGTH], serial[8], capabilities[3] = { 0, 0, 0 };
    static const unsigned char version[5] = { 1, 2, 24, 3, 15 }; /* V01.02 15/03/2024 */
    memset(serial, '0', sizeof serial);

    int controller = posix_openpt(O_RDWR | O_NOCTTY);
    if (controller < 0 || grantpt(controller) || unlockpt(controller))
        return 1;
    /* Kept open, so that the head can be opened again after HID closes it. */
    int head = open(ptsname(controller), O_RDWR | O_NOCTTY);
    struct termios raw;
    tcgetattr(head, &raw);
    cfmakeraw(&raw);
    raw.c_cc[VMIN] = REPORT_LENGTH;
    raw.c_cc[VTIME] = 0;
    tcsetattr(head, TCSANOW, &raw);
    setvbuf(stdout, NULL, _IOLBF, 0);
    printf("%s\n", ptsname(controller));

    for (;;)
    {
        for (size_t got = 0; got < REPORT_LENGTH;)
        {
            ssize_t n = read(controller, report + got, REPORT_LENGTH - got);
            if (n <= 0)
                return 1;
            got += n;
        }

        unsigned char reply[REPORT_LENGTH] = { 0, report[1] };
        switch (report[1])
        {
        case 255:
            memcpy(reply + 3, serial, 8);
            break;
        case 253:
            memcpy(serial, report + 2, 8);
            printf("serial %.8s\n", serial);
            continue;
        case 252:
            memcpy(reply + 3, capabilities, 3);
            break;
        case 251:
            memcpy(capabilities, report + 2, 3);
            printf("capabilities %d %d %d\n", capabilities[0], capabilities[1], capabilities[2]);
            continue;
        case 254:
            memcpy(reply + 3, version, 5);
            break;
        case 146:
            printf("tally %s\n", report[2] ? "on" : "off");
            continue;
        default:
            printf("report");
            for (int i = 0; i < REPORT_LENGTH; i++)
                printf(" %d", report[i]);
            printf("\n");
            continue;
        }
        write(controller, reply, REPORT_LENGTH);
    }
}
