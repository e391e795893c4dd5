/* Stand-in for the tester board's USB driver library pertx (libpertx.so): no device; registers and byte memories only. */
/*
 * Build: gcc -shared -fPIC -o libpertx.so pertx.c
 *
 * Only the functions that the project's code calls through [DllImport("pertx")] (eARCBasic FX2intf.cs, CommandLineControl Program.cs) are here.
 * Boards:    PERTX_BOARDS boards (unset or not a number: 1; 0: none), named "pertX-0", "pertX-1", ...
 * Handles:   non-zero; 0 means no handle. Several handles may point at the same board and share its state.
 * Registers: 65536 per board (address & 0xFFFF), 32-bit, all 0 at start; a read gives back what was written.
 * Memories:  256-byte pages per board, keyed by I2C path (pertXI2cPathSelect), device address (& 0xFF) and segment;
 *            all 0 at start; the offset wraps inside its page, as an 8-bit register offset does.
 * Errors:    -1 (unknown or closed handle, bad argument); 0 is success.
 */
#include <pthread.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

#define MAX_BOARDS 64
#define REG_COUNT  0x10000
#define PAGE_SIZE  256

struct page
{
    int path;
    int dev_addr;
    int segment;
    unsigned char data[PAGE_SIZE];
    struct page *next;
};

struct board
{
    int *regs;
    struct page *pages;
};

static pthread_mutex_t lock = PTHREAD_MUTEX_INITIALIZER;
static struct board boards[MAX_BOARDS];
static int *open_board = NULL;   /* open_board[handle - 1] = board index, or -1 when that handle is closed */
static int open_count = 0;
static int i2c_path = 0;

static const char name_prefix[] = "pertX-";

static int board_count(void)
{
    const char *s = getenv("PERTX_BOARDS");
    char *end;
    long n;

    if (s == NULL || *s == '\0')
        return 1;
    n = strtol(s, &end, 10);
    if (*end != '\0' || n < 0)
        return 1;
    return (n > MAX_BOARDS) ? MAX_BOARDS : (int)n;
}

/* Board index of an open handle, or -1. Call with the lock held. */
static int board_of(int handle)
{
    int b;

    if (handle < 1 || handle > open_count)
        return -1;
    b = open_board[handle - 1];
    if (b < 0 || b >= board_count())
        return -1;
    return b;
}

/* The page for (path, dev_addr, segment) of a board, made (zeroed) on first use; NULL when out of memory. */
static struct page *find_page(int b, int dev_addr, int segment)
{
    struct page *p;

    for (p = boards[b].pages; p != NULL; p = p->next)
    {
        if (p->path == i2c_path && p->dev_addr == dev_addr && p->segment == segment)
            return p;
    }
    p = calloc(1, sizeof(struct page));
    if (p == NULL)
        return NULL;
    p->path = i2c_path;
    p->dev_addr = dev_addr;
    p->segment = segment;
    p->next = boards[b].pages;
    boards[b].pages = p;
    return p;
}

/* Copies count bytes between data and a page; write != 0 stores into the page. Returns 0 or -1. */
static int mem_access(int handle, int dev_addr, int segment, int reg_offset, unsigned char *data, int count, int write)
{
    int ret = -1;
    int b, i;
    struct page *p;

    if (count < 0 || (count > 0 && data == NULL))
        return -1;
    pthread_mutex_lock(&lock);
    b = board_of(handle);
    if (b >= 0)
    {
        p = find_page(b, dev_addr & 0xFF, segment & 0xFF);
        if (p != NULL)
        {
            for (i = 0; i < count; i++)
            {
                if (write)
                    p->data[(reg_offset + i) & 0xFF] = data[i];
                else
                    data[i] = p->data[(reg_offset + i) & 0xFF];
            }
            ret = 0;
        }
    }
    pthread_mutex_unlock(&lock);
    return ret;
}

/* Stores a newly malloc'ed UTF-16 copy of an ASCII string in *name (the caller frees it). */
static int put_name(unsigned short **name, const char *s)
{
    size_t n = strlen(s);
    size_t i;
    unsigned short *w = malloc((n + 1) * sizeof(unsigned short));

    if (w == NULL)
        return -1;
    for (i = 0; i <= n; i++)
        w[i] = (unsigned char)s[i];
    *name = w;
    return 0;
}

/* Board index named by a UTF-16 name "pertX-<n>" with n < PERTX_BOARDS, or -1. */
static int parse_name(const unsigned short *name)
{
    size_t k = strlen(name_prefix);
    size_t i;
    long n = 0;

    if (name == NULL)
        return -1;
    for (i = 0; i < k; i++)
    {
        if (name[i] != (unsigned char)name_prefix[i])
            return -1;
    }
    if (name[k] == 0 || (name[k] == '0' && name[k + 1] != 0))
        return -1;
    for (i = k; name[i] != 0; i++)
    {
        if (name[i] < '0' || name[i] > '9' || n >= MAX_BOARDS)
            return -1;
        n = n * 10 + (name[i] - '0');
    }
    return (n < board_count()) ? (int)n : -1;
}

/* Name of board index in *name and 0; for no such board an empty name and -1. *name is always a new malloc'ed string. */
int pertXGetDeviceName(int index, unsigned short **name)
{
    char buf[32] = "";
    int ret = -1;

    if (name == NULL)
        return -1;
    if (index >= 0 && index < board_count())
    {
        snprintf(buf, sizeof(buf), "%s%d", name_prefix, index);
        ret = 0;
    }
    if (put_name(name, buf) != 0)
        return -1;
    return ret;
}

/* A new non-zero handle for a board name from pertXGetDeviceName; 0 for an unknown name. */
int pertXGetDeviceHandle(const unsigned short *DevName)
{
    int b = parse_name(DevName);
    int h = 0;
    int i;
    int *grown;

    if (b < 0)
        return 0;
    pthread_mutex_lock(&lock);
    for (i = 0; i < open_count; i++)
    {
        if (open_board[i] < 0)
        {
            h = i + 1;
            break;
        }
    }
    if (h == 0)
    {
        grown = realloc(open_board, (size_t)(open_count + 16) * sizeof(int));
        if (grown != NULL)
        {
            open_board = grown;
            for (i = open_count; i < open_count + 16; i++)
                open_board[i] = -1;
            h = open_count + 1;
            open_count += 16;
        }
    }
    if (h != 0)
    {
        if (boards[b].regs == NULL)
            boards[b].regs = calloc(REG_COUNT, sizeof(int));
        if (boards[b].regs != NULL)
            open_board[h - 1] = b;
        else
            h = 0;
    }
    pthread_mutex_unlock(&lock);
    return h;
}

/* Closes a handle: 0, or -1 when it was not open. The board keeps its registers and memories. */
int pertXCloseDev(int handle)
{
    int ret = -1;

    pthread_mutex_lock(&lock);
    if (board_of(handle) >= 0)
    {
        open_board[handle - 1] = -1;
        ret = 0;
    }
    pthread_mutex_unlock(&lock);
    return ret;
}

/* *data = register addr & 0xFFFF: 0, or -1 (bad handle; *data untouched). */
int pertXwRegReadSD(int handle, int addr, int *data)
{
    int ret = -1;
    int b;

    if (data == NULL)
        return -1;
    pthread_mutex_lock(&lock);
    b = board_of(handle);
    if (b >= 0)
    {
        *data = boards[b].regs[addr & 0xFFFF];
        ret = 0;
    }
    pthread_mutex_unlock(&lock);
    return ret;
}

/* Register addr & 0xFFFF = data: 0, or -1 (bad handle). */
int pertXwRegWriteSD(int handle, int addr, int data)
{
    int ret = -1;
    int b;

    pthread_mutex_lock(&lock);
    b = board_of(handle);
    if (b >= 0)
    {
        boards[b].regs[addr & 0xFFFF] = data;
        ret = 0;
    }
    pthread_mutex_unlock(&lock);
    return ret;
}

/* Selects the I2C path (memory set) used by the DDC calls that follow, for all handles: 0, or -1 for a negative path. */
int pertXI2cPathSelect(int pathId)
{
    if (pathId < 0)
        return -1;
    pthread_mutex_lock(&lock);
    i2c_path = pathId;
    pthread_mutex_unlock(&lock);
    return 0;
}

/* One byte (data & 0xFF) to segment 0 of the current path: 0, or -1. */
int pertXDdc_write(int handle, int dev_addr, int reg_offset, int data)
{
    unsigned char byte = (unsigned char)(data & 0xFF);

    return mem_access(handle, dev_addr, 0, reg_offset, &byte, 1, 1);
}

/* One byte from segment 0 of the current path: 0..255, or -1. */
int pertXDdc_read(int handle, int dev_addr, int reg_offset)
{
    unsigned char byte = 0;

    if (mem_access(handle, dev_addr, 0, reg_offset, &byte, 1, 0) != 0)
        return -1;
    return byte;
}

/* count bytes to segment 0 of the current path: 0, or -1. */
int pertXDdcSw_WriteBurst(int handle, int dev_addr, int reg_offset, unsigned char *data, int count)
{
    return mem_access(handle, dev_addr, 0, reg_offset, data, count, 1);
}

/* count bytes from segment 0 of the current path: 0, or -1 (data untouched). */
int pertXDdcSw_ReadBurst(int handle, int dev_addr, int reg_offset, unsigned char *data, int count)
{
    return mem_access(handle, dev_addr, 0, reg_offset, data, count, 0);
}

/* count bytes from segment segment_ptr (& 0xFF) of the current path: 0, or -1 (data untouched). */
int pertXDdcSw_ReadBurst_segment(int handle, int dev_addr, int segment_ptr, int reg_offset, unsigned char *data, int count)
{
    return mem_access(handle, dev_addr, segment_ptr, reg_offset, data, count, 0);
}
