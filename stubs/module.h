/* Stand-in for the radio module (hardware these machines lack): the module's side of the link,
   shared by the serial stand-in (serial_module.c) and the I2C one (mpsse.c). */
#ifndef MODULE_H
#define MODULE_H

#include <stddef.h>

/* Hands the module the bytes that the host sent. */
void module_feed(const unsigned char *bytes, size_t count);

/* Takes up to max of the bytes the module has queued for the host; returns how many. */
size_t module_take(unsigned char *out, size_t max);

#endif
