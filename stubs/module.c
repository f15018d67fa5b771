/* Stand-in for the radio module (hardware these machines lack): answers AT lines, receives a
   YMODEM upload into its flash, a file named by MODULE_FLASH (default module_flash.bin), and
   sends that flash back on the I2C read-flash request. */
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include "module.h"

#define SOH 0x01
#define STX 0x02
#define EOT 0x04
#define ACK 0x06
#define NAK 0x15
#define CA 0x18
#define C 0x43

static unsigned char out_queue[4096];
static size_t out_len;

static unsigned char frame[3 + 1024 + 2];
static size_t frame_len, frame_need;
static unsigned char line[256];
static size_t line_len;
static int last_was_ca;

static int transferring, eot_seen;
static unsigned next_block;
static long expected_size;
static unsigned char *received;
static size_t received_len;

static unsigned char *flash;
static size_t flash_len, download_part;

static const char *flash_path(void)
{
    const char *path = getenv("MODULE_FLASH");
    return path && *path ? path : "module_flash.bin";
}

static unsigned crc16(const unsigned char *data, size_t count)
{
    unsigned crc = 0;
    for (size_t i = 0; i < count; i++) {
        crc ^= (unsigned)data[i] << 8;
        for (int bit = 0; bit < 8; bit++)
            crc = (crc & 0x8000) ? ((crc << 1) ^ 0x1021) & 0xFFFF : (crc << 1) & 0xFFFF;
    }
    return crc;
}

static void queue(const void *bytes, size_t count)
{
    if (out_len + count > sizeof out_queue)
        return;
    memcpy(out_queue + out_len, bytes, count);
    out_len += count;
}

static void queue_byte(unsigned char b)
{
    queue(&b, 1);
}

static void queue_frame(unsigned char header, unsigned char n, const unsigned char *data, size_t size)
{
    unsigned crc = crc16(data, size);
    unsigned char start[3] = { header, n, (unsigned char)(255 - n) }, end[2] = { crc >> 8, crc & 0xFF };
    queue(start, 3);
    queue(data, size);
    queue(end, 2);
}

/* The I2C read-flash request: the request echoed and ACK, then the header frame with the
   flash's name and size. */
static void start_download(const unsigned char *request)
{
    const char *path = flash_path(), *name = strrchr(path, '/');
    name = name ? name + 1 : path;
    FILE *f = fopen(path, "rb");
    free(flash);
    flash = NULL;
    flash_len = 0;
    if (f) {
        unsigned char chunk[4096];
        size_t n;
        while ((n = fread(chunk, 1, sizeof chunk, f)) > 0) {
            flash = realloc(flash, flash_len + n);
            memcpy(flash + flash_len, chunk, n);
            flash_len += n;
        }
        fclose(f);
    }
    queue(request, 3);
    queue_byte(ACK);
    unsigned char header[128] = { 0 };
    snprintf((char *)header, sizeof header - 21, "%s", name);
    snprintf((char *)header + strlen((char *)header) + 1, 21, "%zu", flash_len);
    queue_frame(SOH, 0, header, sizeof header);
    download_part = 1;
}

/* Each ACK from the host during a read queues the next part: the data blocks, EOT, and the
   empty block 0. */
static void download_next(void)
{
    size_t blocks = (flash_len + 1023) / 1024;
    unsigned char data[1024] = { 0 };
    if (download_part <= blocks) {
        size_t offset = (download_part - 1) * 1024, count = flash_len - offset < 1024 ? flash_len - offset : 1024;
        memcpy(data, flash + offset, count);
        queue_frame(STX, (unsigned char)download_part, data, 1024);
    } else if (download_part == blocks + 1) {
        queue_byte(EOT);
    } else if (download_part == blocks + 2) {
        queue_frame(SOH, 0, data, 128);
    } else {
        download_part = 0;
        return;
    }
    download_part++;
}

static void write_flash(void)
{
    FILE *f = fopen(flash_path(), "wb");
    if (!f)
        return;
    size_t count = received_len < (size_t)expected_size ? received_len : (size_t)expected_size;
    fwrite(received, 1, count, f);
    fclose(f);
}

static void handle_frame(void)
{
    size_t size = frame[0] == SOH ? 128 : 1024;
    unsigned char n = frame[1], *data = frame + 3;
    if ((unsigned char)(n ^ frame[2]) != 0xFF ||
        crc16(data, size) != ((unsigned)data[size] << 8 | data[size + 1])) {
        queue_byte(NAK);
    } else if (transferring && !eot_seen && n == (unsigned char)next_block) {
        received = realloc(received, received_len + size);
        memcpy(received + received_len, data, size);
        received_len += size;
        next_block++;
        queue_byte(ACK);
    } else if (transferring && !eot_seen && next_block > 1 && n == (unsigned char)(next_block - 1)) {
        queue_byte(ACK); /* a repeated block is not stored again */
    } else if (n == 0 && data[0]) {
        /* block 0 with a name: name, NUL, size in decimal */
        expected_size = strtol((char *)data + strnlen((char *)data, size - 1) + 1, NULL, 10);
        received_len = 0;
        next_block = 1;
        transferring = 1;
        eot_seen = 0;
        queue_byte(ACK);
        queue_byte(C);
    } else if (n == 0) {
        /* the empty block 0 ends the batch */
        if (transferring && eot_seen)
            write_flash();
        transferring = eot_seen = 0;
        queue_byte(ACK);
    } else {
        queue_byte(NAK);
    }
}

static void handle_line(void)
{
    if (line_len == 0)
        return;
    if (line_len == 2 && memcmp(line, "AT", 2) == 0)
        queue("\r\nOK\r\n", 6);
    else
        queue("\r\nERROR\r\n", 9);
    line_len = 0;
}

static void feed_byte(unsigned char b)
{
    if (frame_need) {
        frame[frame_len++] = b;
        if (frame_len == frame_need) {
            frame_need = 0;
            handle_frame();
        }
        return;
    }
    if (b == CA) {
        if (last_was_ca) {
            transferring = eot_seen = 0;
            queue_byte(ACK);
        }
        last_was_ca = !last_was_ca;
        return;
    }
    last_was_ca = 0;
    switch (b) {
    case SOH:
    case STX:
        frame[0] = b;
        frame_len = 1;
        frame_need = 3 + (b == SOH ? 128 : 1024) + 2;
        break;
    case EOT:
        eot_seen = transferring;
        queue_byte(ACK);
        queue_byte(C);
        break;
    case ACK:
        if (download_part)
            download_next();
        break;
    case '\n':
        break;
    case '\r':
        handle_line();
        break;
    default:
        if (line_len < sizeof line)
            line[line_len++] = b;
        if (line_len == 3 && memcmp(line, "\x55\x11\x7E", 3) == 0) {
            start_download(line);
            line_len = 0;
        }
    }
}

void module_feed(const unsigned char *bytes, size_t count)
{
    for (size_t i = 0; i < count; i++)
        feed_byte(bytes[i]);
}

size_t module_take(unsigned char *out, size_t max)
{
    size_t count = out_len < max ? out_len : max;
    memcpy(out, out_queue, count);
    memmove(out_queue, out_queue + count, out_len - count);
    out_len -= count;
    return count;
}
