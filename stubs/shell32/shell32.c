/* Stand-in for the Windows shell (shell32.dll) off Windows: ShellExecute opens nothing, it only
   prints and logs to shell32.log in the current folder what it was asked to open. */
#include <stdio.h>

void *ShellExecute(void *hwnd, const char *operation, const char *file, const char *parameters, const char *directory, int show)
{
    FILE *log = fopen("shell32.log", "a");

    printf("%s %s %s\n", operation, file, parameters);
    fflush(stdout);
    if (log != NULL)
    {
        fprintf(log, "%s %s %s\n", operation, file, parameters);
        fclose(log);
    }
    /* Above 32, which Windows reads as success. */
    return (void *)42;
}
