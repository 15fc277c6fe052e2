/* Stand-in for macOS IOKit (/System/Library/Frameworks/IOKit.framework/IOKit): only the four
   functions LiPo.GetIdentifier declares with DllImport. Every lookup answers "no such device"
   (0 / NULL), so LiPo's own fallback runs. Built and installed by install.sh. */
#include <stdint.h>
#include <stddef.h>

typedef uint32_t io_object_t;      /* mach_port_t on macOS */
typedef const void *CFTypeRef;

/* IOServiceMatching(const char *name): no matching dictionary. */
void *IOServiceMatching(const char *name) { (void)name; return NULL; }

/* IOServiceGetMatchingService(mach_port_t, CFDictionaryRef): no service (IO_OBJECT_NULL). */
io_object_t IOServiceGetMatchingService(uint32_t masterPort, const void *matching)
{ (void)masterPort; (void)matching; return 0; }

/* IORegistryEntryCreateCFProperty(entry, CFStringRef key, CFAllocatorRef, IOOptionBits): none. */
CFTypeRef IORegistryEntryCreateCFProperty(io_object_t entry, const void *key, const void *allocator, uint32_t options)
{ (void)entry; (void)key; (void)allocator; (void)options; return NULL; }

/* IOObjectRelease(io_object_t): kern_return_t, KERN_SUCCESS. */
int IOObjectRelease(io_object_t object) { (void)object; return 0; }
