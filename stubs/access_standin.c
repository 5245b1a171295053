/* Stand-in for the "Microsoft Access Driver (*.mdb, *.accdb)" on Linux. The SQLite ODBC driver
 * (Debian package libsqliteodbc) does the work; unixODBC finds every SQL* entry point there through
 * this library's link to it, except the three below, which adapt what Access and SQLite say
 * differently: the connection string's DBQ=<file> becomes Database=<file> (UTF-8) with NoCreat=1,
 * so a missing file fails as with Access, and a leading SELECT TOP n becomes a trailing LIMIT n. */
#include <ctype.h>
#include <dlfcn.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>
#include <sql.h>
#include <sqlext.h>

typedef SQLRETURN (SQL_API *connect_fn)(SQLHDBC, SQLHWND, SQLCHAR *, SQLSMALLINT, SQLCHAR *, SQLSMALLINT, SQLSMALLINT *, SQLUSMALLINT);
typedef SQLRETURN (SQL_API *text_fn)(SQLHSTMT, SQLCHAR *, SQLINTEGER);

/* The SQLite driver's own function of that name (SQLITE_DRIVER is its path, set by setup.sh). */
static void *real(const char *name)
{
    static void *driver;
    if (!driver) driver = dlopen(SQLITE_DRIVER, RTLD_NOW);
    return dlsym(driver, name);
}

SQLRETURN SQL_API SQLDriverConnect(SQLHDBC dbc, SQLHWND window, SQLCHAR *in, SQLSMALLINT inLength,
                                   SQLCHAR *out, SQLSMALLINT outMax, SQLSMALLINT *outLength, SQLUSMALLINT completion)
{
    const char *p = (const char *)in, *end = p + (inLength == SQL_NTS ? strlen(p) : (size_t)inLength);
    char *text = malloc(2 * (end - p) + 32), *w = text;
    while (p < end) {
        const char *key = p, *equals = memchr(p, '=', end - p);
        if (!equals) equals = end;
        const char *value = equals < end ? equals + 1 : end, *stop = value;
        if (stop < end && *stop == '{') { while (stop < end && *stop != '}') stop++; if (stop < end) stop++; }
        while (stop < end && *stop != ';') stop++;
        while (key < equals && isspace((unsigned char)*key)) key++;
        if (equals - key >= 3 && !strncasecmp(key, "DBQ", 3) && (equals - key == 3 || isspace((unsigned char)key[3]))) {
            const char *v = value, *v_end = stop;
            if (v < v_end && *v == '{') { v++; if (v_end[-1] == '}') v_end--; }
            w += sprintf(w, "Database=");
            /* unixODBC narrows the program's UTF-16 string to Latin-1 for this ANSI driver. */
            for (; v < v_end; v++) {
                unsigned char c = (unsigned char)*v;
                if (c < 0x80) *w++ = c; else { *w++ = 0xC0 | c >> 6; *w++ = 0x80 | (c & 0x3F); }
            }
        } else {
            memcpy(w, p, stop - p); w += stop - p;
        }
        if (stop < end) *w++ = ';';
        p = stop < end ? stop + 1 : end;
    }
    strcpy(w, w > text && w[-1] != ';' ? ";NoCreat=1" : "NoCreat=1");
    SQLRETURN result = ((connect_fn)real("SQLDriverConnect"))(dbc, window, (SQLCHAR *)text, SQL_NTS, out, outMax, outLength, completion);
    free(text);
    return result;
}

/* "SELECT TOP n rest[;]" as "SELECT rest LIMIT n", or NULL when the text does not start so. */
static char *limit(const SQLCHAR *sql, SQLINTEGER length)
{
    const char *p = (const char *)sql, *end = p + (length == SQL_NTS ? strlen(p) : (size_t)length);
    while (p < end && isspace((unsigned char)*p)) p++;
    const char *select = p;
    if (end - p < 7 || strncasecmp(p, "SELECT", 6) || !isspace((unsigned char)p[6])) return NULL;
    for (p += 6; p < end && isspace((unsigned char)*p); p++) {}
    if (end - p < 4 || strncasecmp(p, "TOP", 3) || !isspace((unsigned char)p[3])) return NULL;
    for (p += 3; p < end && isspace((unsigned char)*p); p++) {}
    const char *digits = p;
    while (p < end && isdigit((unsigned char)*p)) p++;
    if (p == digits || p == end || !isspace((unsigned char)*p)) return NULL;
    const char *rest = p;
    while (end > rest && (isspace((unsigned char)end[-1]) || end[-1] == ';')) end--;
    char *text = malloc((end - select) + 16);
    sprintf(text, "SELECT%.*s LIMIT %.*s", (int)(end - rest), rest, (int)(rest - digits), digits);
    return text;
}

static SQLRETURN rewritten(const char *name, SQLHSTMT statement, SQLCHAR *sql, SQLINTEGER length)
{
    char *text = limit(sql, length);
    SQLRETURN result = ((text_fn)real(name))(statement, text ? (SQLCHAR *)text : sql, text ? SQL_NTS : length);
    free(text);
    return result;
}

SQLRETURN SQL_API SQLPrepare(SQLHSTMT statement, SQLCHAR *sql, SQLINTEGER length) { return rewritten("SQLPrepare", statement, sql, length); }
SQLRETURN SQL_API SQLExecDirect(SQLHSTMT statement, SQLCHAR *sql, SQLINTEGER length) { return rewritten("SQLExecDirect", statement, sql, length); }
