/* Stand-in for Windows' user32.dll GetWindowLong under Mono, which maps user32.dll to its own library whose GetWindowLongA always answers 0. */
#include <mono/metadata/image.h>
#include <mono/metadata/object.h>

/* Exported by the runtime but missing from its installed headers. */
void *mono_threads_enter_gc_unsafe_region(void **stackdata);
void mono_threads_exit_gc_unsafe_region(void *cookie, void **stackdata);

#define GWL_STYLE (-16)
#define WS_VSCROLL 0x200000
#define WS_HSCROLL 0x100000

/* Mono's TextBoxBase draws its scrollbars as child controls in the fields vscroll and hscroll. Their
   own is_visible flag is read, because Control.Visible also answers false while the form is hidden. */
static int bar_shown(MonoObject *tb, MonoClass *tbb, MonoClass *control, const char *field) {
    MonoObject *bar = NULL;
    MonoBoolean shown = 0;
    mono_field_get_value(tb, mono_class_get_field_from_name(tbb, field), &bar);
    if (bar) mono_field_get_value(bar, mono_class_get_field_from_name(control, "is_visible"), &shown);
    return shown;
}

/* Answers the WS_VSCROLL and WS_HSCROLL bits of GWL_STYLE for a TextBoxBase, 0 for anything else.
   It is only called through P/Invoke, so the thread is attached and already in the caller's
   AppDomain, whose Control.FromHandle knows the handle; attaching to the root domain would leave it.
   P/Invoke leaves the thread GC-safe, so it turns GC-unsafe while it holds managed objects. */
int GetWindowLong(void *hwnd, int index) {
    if (index != GWL_STYLE) return 0;
    void *stackdata;
    void *cookie = mono_threads_enter_gc_unsafe_region(&stackdata);
    MonoImage *swf = mono_image_loaded("System.Windows.Forms");
    MonoClass *control = mono_class_from_name(swf, "System.Windows.Forms", "Control");
    MonoClass *tbb = mono_class_from_name(swf, "System.Windows.Forms", "TextBoxBase");
    void *args[] = { &hwnd };
    MonoObject *ctl = mono_runtime_invoke(mono_class_get_method_from_name(control, "FromHandle", 1), NULL, args, NULL);
    int style = 0;
    if (ctl && mono_object_isinst(ctl, tbb))
        style = (bar_shown(ctl, tbb, control, "vscroll") ? WS_VSCROLL : 0)
              | (bar_shown(ctl, tbb, control, "hscroll") ? WS_HSCROLL : 0);
    mono_threads_exit_gc_unsafe_region(cookie, &stackdata);
    return style;
}
