/* Stand-in for the Windows user32 library under Mono on Linux: exports the functions that
   NativeWindowMethods imports and hands each call on to the managed stand-in, the class
   Stubs.User32 in User32Stub.dll beside this library, through Mono's embedding API. */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <limits.h>
#include <stdint.h>
#include <string.h>

void *mono_domain_get(void);
void *mono_domain_assembly_open(void *domain, const char *name);
void *mono_assembly_get_image(void *assembly);
void *mono_class_from_name(void *image, const char *name_space, const char *name);
void *mono_class_get_method_from_name(void *klass, const char *name, int param_count);
void *mono_runtime_invoke(void *method, void *obj, void **params, void **exc);
void *mono_object_unbox(void *obj);

static intptr_t call(const char *name, int param_count, void **params)
{
	static void *klass;
	if (!klass) {
		Dl_info info;
		char path[PATH_MAX];
		dladdr((void *)call, &info);
		strcpy(path, info.dli_fname);
		strcpy(strrchr(path, '/') + 1, "User32Stub.dll");
		klass = mono_class_from_name(mono_assembly_get_image(mono_domain_assembly_open(mono_domain_get(), path)), "Stubs", "User32");
	}
	return *(intptr_t *)mono_object_unbox(mono_runtime_invoke(mono_class_get_method_from_name(klass, name, param_count), NULL, params, NULL));
}

intptr_t SendMessage(intptr_t hwnd, intptr_t msg, intptr_t wParam, intptr_t lParam)
{
	int message = (int)msg;
	void *params[] = { &hwnd, &message, &wParam, &lParam };
	return call("SendMessage", 4, params);
}

intptr_t WindowFromPoint(int64_t point)
{
	int x = (int)point, y = (int)(point >> 32);
	void *params[] = { &x, &y };
	return call("WindowFromPoint", 2, params);
}

short GetKeyState(int virtualKey)
{
	void *params[] = { &virtualKey };
	return (short)call("GetKeyState", 1, params);
}

int GetKeyboardState(unsigned char *keyState)
{
	void *params[] = { &keyState };
	return call("GetKeyboardState", 1, params);
}
