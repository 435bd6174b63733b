/* Stand-in for Windows' kernel32.dll and hid.dll under Mono on Linux: the five calls of Win32Usb.
   Files are opened through Mono's own file layer, so that Mono's FileStream accepts the handle;
   the stand-in's HID devices are pseudo-terminals with the stand-in head's report lengths. */
#include <stdlib.h>
#include <string.h>
#include <stdint.h>
#include <unistd.h>
#include <mono/jit/jit.h>
#include <mono/metadata/debug-helpers.h>

#define GENERIC_READ 0x80000000u
#define GENERIC_WRITE 0x40000000u
#define FILE_FLAG_OVERLAPPED 0x40000000u /* the same value as FileOptions.Asynchronous */
#define REPORT_LENGTH 11 /* report ID and 10 bytes */

typedef struct { short input_length, output_length; } preparsed_data;

static MonoObject *invoke(const char *description, void **args)
{
    MonoMethodDesc *desc = mono_method_desc_new(description, 1);
    MonoMethod *method = mono_method_desc_search_in_image(desc, mono_get_corlib());
    mono_method_desc_free(desc);
    return mono_runtime_invoke(method, NULL, args, NULL);
}

intptr_t CreateFile(const char *path, uint32_t access, uint32_t share, void *security,
    uint32_t disposition, uint32_t flags, void *template_file)
{
    int32_t mode = disposition, file_access = 0, file_share = share, options = flags & FILE_FLAG_OVERLAPPED, error;
    if (access & GENERIC_READ)
        file_access |= 1;
    if (access & GENERIC_WRITE)
        file_access |= 2;
    void *args[] = { mono_string_new(mono_domain_get(), path), &mode, &file_access, &file_share, &options, &error };
    return *(intptr_t *)mono_object_unbox(invoke(
        "System.IO.MonoIO:Open(string,System.IO.FileMode,System.IO.FileAccess,System.IO.FileShare,System.IO.FileOptions,System.IO.MonoIOError&)",
        args));
}

int CloseHandle(intptr_t handle)
{
    int32_t error;
    void *args[] = { &handle, &error };
    return *(int8_t *)mono_object_unbox(invoke("System.IO.MonoIO:Close(intptr,System.IO.MonoIOError&)", args));
}

int HidD_GetPreparsedData(intptr_t handle, preparsed_data **data)
{
    if (!isatty((int)handle))
        return 0;
    *data = malloc(sizeof(preparsed_data));
    (*data)->input_length = (*data)->output_length = REPORT_LENGTH;
    return 1;
}

int HidD_FreePreparsedData(preparsed_data **data)
{
    free(*data);
    *data = NULL;
    return 1;
}

/* Fills the 64-byte HIDP_CAPS: Usage, UsagePage, InputReportByteLength, OutputReportByteLength, ... */
int HidP_GetCaps(preparsed_data *data, short *caps)
{
    memset(caps, 0, 64);
    caps[2] = data->input_length;
    caps[3] = data->output_length;
    return 0x00110000; /* HIDP_STATUS_SUCCESS */
}
