namespace NetcdfCs;
using System;
using System.Runtime.InteropServices;
using System.Text;

/// <summary>
/// P/Invoke of netcdf interface
/// </summary>
public class Api
{
    private const string NetcdfDllFile = "netcdf.dll";
    /// <summary>
    /// Cdecl is applied to every import below, as the netCDF-C functions use it. The x64 runtime
    /// ignores it because that platform has a single calling convention.
    /// </summary>
    private const CallingConvention callingConvention = CallingConvention.Cdecl;

    /// <summary>
    /// Name buffers passed as StringBuilder need a capacity of at least NC_MAX_NAME + 1 to leave
    /// room for the terminating zero.
    /// </summary>
    public const int NC_MAX_NAME = 256;
    public const int NC_MAX_VAR_DIMS = 1024;
    /// <summary>
    /// Pass NC_GLOBAL as the varid to the attribute calls to address file-level attributes instead
    /// of a variable's.
    /// </summary>
    public const int NC_GLOBAL = (-1);
    /// <summary>
    /// Pass NC_UNLIMITED as the len in nc_def_dim to make a growable record dimension.
    /// </summary>
    public const int NC_UNLIMITED = 0;

    public const int NC_NOWRITE = 0x0000;
    public const int NC_WRITE = 0x0001;
    /// <summary>
    /// NC_CLOBBER is zero, so OR-ing it into a mode changes nothing. Overwriting is the default
    /// unless NC_NOCLOBBER is set.
    /// </summary>
    public const int NC_CLOBBER = 0x0000;
    public const int NC_NOCLOBBER = 0x0004;
    public const int NC_64BIT_OFFSET = 0x0200;
    /// <summary>
    /// Create-mode flags are OR-ed into cmode. For example, NC_NETCDF4 | NC_CLASSIC_MODEL gives
    /// 0x1100, a netCDF-4 file restricted to the classic data model.
    /// </summary>
    public const int NC_NETCDF4 = 0x1000;
    public const int NC_CLASSIC_MODEL = 0x0100;

    public const int NC_CHUNKED = 0;
    public const int NC_CONTIGUOUS = 1;
    public const int NC_NOSHUFFLE = 0;
    public const int NC_SHUFFLE = 1;

    public const int NC_FORMAT_CLASSIC = 1;
    public const int NC_FORMAT_64BIT_OFFSET = 2;
    public const int NC_FORMAT_NETCDF4 = 3;
    public const int NC_FORMAT_NETCDF4_CLASSIC = 4;
    public const int NC_FORMAT_64BIT_DATA = 5;

    /// <summary>
    /// Error codes used by NetCDF.
    /// </summary>
    public enum ErrorCode
    {
        /** No Error. */
        NC_NOERR = 0,

        /// <summary>
        /// Every call returns 0 on success and a negative code on failure. Cast the int result to
        /// ErrorCode to inspect it.
        /// </summary>
        NC2_ERR = (-1),
        NC_EBADID = (-33),
        NC_ENFILE = (-34),
        NC_EEXIST = (-35),
        NC_EINVAL = (-36),
        NC_EPERM = (-37),
        NC_ENOTINDEFINE = (-38),
        NC_EINDEFINE = (-39),
        NC_EINVALCOORDS = (-40),
        NC_EMAXDIMS = (-41),
        NC_ENAMEINUSE = (-42),
        NC_ENOTATT = (-43),
        NC_EMAXATTS = (-44),
        NC_EBADTYPE = (-45),
        NC_EBADDIM = (-46),
        NC_EUNLIMPOS = (-47),
        NC_EMAXVARS = (-48),
        NC_ENOTVAR = (-49),
        NC_EGLOBAL = (-50),
        NC_ENOTNC = (-51),
        NC_ESTS = (-52),
        NC_EMAXNAME = (-53),
        NC_EUNLIMIT = (-54),
        NC_ENORECVARS = (-55),
        NC_ECHAR = (-56),
        NC_EEDGE = (-57),
        NC_ESTRIDE = (-58),
        NC_EBADNAME = (-59),
        NC_ERANGE = (-60),

        /**
         * Error return from failed memory allocation.
         */
        NC_ENOMEM = (-61),

        NC_EVARSIZE = (-62),
        NC_EDIMSIZE = (-63),
        NC_ETRUNC = (-64),
        NC_EAXISTYPE = (-65),
        NC_EDAP = (-66),
        NC_ECURL = (-67),
        NC_EIO = (-68),
        NC_ENODATA = (-69),
        NC_EDAPSVC = (-70),
        NC_EDAS = (-71),
        NC_EDDS = (-72),
        NC_EDATADDS = (-73),
        NC_EDAPURL = (-74),
        NC_EDAPCONSTRAINT = (-75),
        NC_ETRANSLATION = (-76),
        /// <summary>
        /// Codes from -100 to -129 are the netCDF-4 range bounded by NC4_FIRST_ERROR and
        /// NC4_LAST_ERROR. Codes from -33 to -76 are the classic range.
        /// </summary>
        NC4_FIRST_ERROR = (-100),
        NC_EHDFERR = (-101),
        NC_ECANTREAD = (-102),
        NC_ECANTWRITE = (-103),
        NC_ECANTCREATE = (-104),
        NC_EFILEMETA = (-105),
        NC_EDIMMETA = (-106),
        NC_EATTMETA = (-107),
        NC_EVARMETA = (-108),
        NC_ENOCOMPOUND = (-109),
        NC_EATTEXISTS = (-110),
        NC_ENOTNC4 = (-111),
        NC_ESTRICTNC3 = (-112),
        NC_ENOTNC3 = (-113),
        NC_ENOPAR = (-114),
        NC_EPARINIT = (-115),
        NC_EBADGRPID = (-116),
        NC_EBADTYPID = (-117),
        NC_ETYPDEFINED = (-118),
        NC_EBADFIELD = (-119),
        NC_EBADCLASS = (-120),
        NC_EMAPTYPE = (-121),
        NC_ELATEFILL = (-122),
        NC_ELATEDEF = (-123),
        NC_EDIMSCALE = (-124),
        NC_ENOGRP = (-125),
        NC_ESTORAGE = (-126),
        NC_EBADCHUNK = (-127),

        /**
         * Feature not built into the library
         */
        NC_ENOTBUILT = (-128),

        NC_EDISKLESS = (-129),
        /// <summary>
        /// NC4_LAST_ERROR shares the value -129 with NC_EDISKLESS. Converting -129 to ErrorCode
        /// therefore may print either name, so compare against values rather than names.
        /// </summary>
        NC4_LAST_ERROR = (-129),
    } ;

    /// <summary>
    /// The values equal NC_NOWRITE and NC_WRITE, so the enum is passed to nc_open as the raw int
    /// mode.
    /// </summary>
    public enum FileMode
    {
        NoWrite = 0,
        Write = 1
    };


    /// <summary>
    /// The values equal the NC_FORMAT_* constants, so the int returned by nc_inq_format can be cast
    /// directly to this enum.
    /// </summary>
    public enum FileFormat
    {
        Classic = 1,
        SixtyFourBitOffset = 2,
        Netcdf4 = 3,
        Netcdf4Classic = 4,
        SixtyFourBitData = 5
    }

    /// <summary>
    /// Create-mode flags for nc_create, set from the NC_* constants above.
    /// </summary>
    public enum CreateModeFlag
    {
        OverwriteEnable = NC_CLOBBER,
        OverwriteDisable = NC_NOCLOBBER,
        WriteNetcdf4 = NC_NETCDF4,
        Classic = NC_CLASSIC_MODEL
    }


    /// <summary>
    /// A string parameter without an explicit CharSet is marshaled as ANSI. Paths and names outside
    /// the active code page may not reach the library unchanged.
    /// </summary>
    [DllImport(NetcdfDllFile, CallingConvention = callingConvention)]
    // int nc_open(const char *path, int mode, int *ncidp);
    public static extern int nc_open(
                       string path,
                       FileMode mode,
                       out int ncidp);

    [DllImport(NetcdfDllFile, CallingConvention = callingConvention)]
    // int nc_create(const char* path, int cmode, int* ncidp);
    public static extern int nc_create(
                       string path,
                       int cmode,
                       out int ncidp);

    /// <summary>
    /// nc_redef re-enters define mode so that dimensions, variables and attributes can be added.
    /// Data calls fail in define mode until nc_enddef is called.
    /// </summary>
    [DllImport(NetcdfDllFile, CallingConvention = callingConvention)]
    // int nc_redef(int ncid);
    public static extern int nc_redef(int ncid);


    [DllImport(NetcdfDllFile, CallingConvention = callingConvention)]
    // int nc_enddef(int ncid);
    public static extern int nc_enddef(int ncid);


    [DllImport(NetcdfDllFile, CallingConvention = callingConvention)]
    // int nc_close(int ncid);
    public static extern int nc_close(int ncid);

    [DllImport(NetcdfDllFile, CallingConvention = callingConvention)]
    // int nc_inq(int ncid, int *ndimsp, int *nvarsp, int *nattsp, int *unlimdimidp);
    public static extern int nc_inq(
                   int ncid,
                   out int ndimsp,
                   out int nvarsp,
                   out int nattsp,
                   out int unlimdimidp);

    /// <summary>
    /// The library writes one id per unlimited dimension into unlimdimidsp, so the array must be at
    /// least that long.
    /// </summary>
    [DllImport(NetcdfDllFile, CallingConvention = callingConvention)]
    // int nc_inq_unlimdims(int ncid, int *nunlimdimsp, int *unlimdimidsp);
    public static extern int nc_inq_unlimdims(
                       int ncid,
                       out int nunlimdimsp,
                       int[] unlimdimidsp);

    [DllImport(NetcdfDllFile, CallingConvention = callingConvention)]
    // int nc_inq_format(int ncid, int *formatp);
    public static extern int nc_inq_format(
                       int ncid,
                       out int formatp);

    /// <summary>
    /// dimidsp receives ndims ids, up to NC_MAX_VAR_DIMS. Allocate it at that bound, or after
    /// learning ndims from a first call.
    /// </summary>
    [DllImport(NetcdfDllFile, CallingConvention = callingConvention)]
    // int nc_inq_var(int ncid, int varid, char *name, nc_type *xtypep, int *ndimsp, int *dimidsp, int *nattsp);
    public static extern int nc_inq_var(
                       int ncid,
                       int varid,
                       StringBuilder name,
                       out NcType xtypep,
                       out int ndimsp,
                       int[] dimidsp,
                       out int nattsp);

    /// <summary>
    /// The chunk sizes are written through chunksizesp, one size_t per dimension of the variable.
    /// </summary>
    [DllImport(NetcdfDllFile, CallingConvention = callingConvention)]
    // nc_inq_var_chunking ( int 	ncid, int 	varid, int * 	storagep, size_t * 	chunksizesp )
    public static extern int nc_inq_var_chunking(
                      int ncid,
                      int varid,
                      out int storagep,
                      nint[] chunksizesp);

    /// <summary>
    /// size_t is mapped to nint, which has the same width as a native pointer on both 32-bit and
    /// 64-bit processes.
    /// </summary>
    [DllImport(NetcdfDllFile, CallingConvention = callingConvention)]
    // int nc_inq_dim(int ncid, int dimid, char *name, size_t *lenp);
    public static extern int nc_inq_dim(
                       int ncid,
                       int dimid,
                       StringBuilder name,
                       out nint lenp);

    [DllImport(NetcdfDllFile, CallingConvention = callingConvention)]
    // int nc_inq_attlen(int ncid, int varid, const char *name, size_t *lenp);
    public static extern int nc_inq_attlen(
                                  int ncid,
                                  int varid,
                                  string name,
                                  out nint lenp);

    [DllImport(NetcdfDllFile, CallingConvention = callingConvention)]
    // int nc_inq_attname(int ncid, int varid, int attnum, char *name);
    public static extern int nc_inq_attname(
                                  int ncid,
                                  int varid,
                                  int attnum,
                                  StringBuilder name);

    [DllImport(NetcdfDllFile, CallingConvention = callingConvention)]
    // int nc_inq_att(int ncid, int varid, const char *name, nc_type *xtypep, size_t *lenp);
    public static extern int nc_inq_att(
                       int ncid,
                       int varid,
                       string name,
                       out NcType xtypep,
                       out nint lenp);

    /// <summary>
    /// op must point to len elements of xtype that stay fixed in memory for the duration of the
    /// call, for example a pinned array or unmanaged memory.
    /// </summary>
    [DllImport(NetcdfDllFile, CallingConvention = callingConvention)]
    // int nc_put_att(int ncid, int varid, const char *name, nc_type xtype, size_t len, const void *op);
    public static extern int nc_put_att(
                       int ncid,
                       int varid,
                       string name,
                       NcType xtype,
                       nint len,
                       nint op);

    /// <summary>
    /// Text attributes carry no terminating zero. Size the buffer from nc_inq_attlen exactly, and
    /// decode only that many bytes.
    /// </summary>
    [DllImport(NetcdfDllFile, CallingConvention = callingConvention)]
    // int nc_get_att_text(int ncid, int varid, const char *name, char *value);
    public static extern int nc_get_att_text(
                       int ncid,
                       int varid,
                       string name,
                       byte[] value);

    [DllImport(NetcdfDllFile, CallingConvention = callingConvention)]
    // int nc_get_att_schar(int ncid, int varid, const char *name, signed char *value);
    public static extern int nc_get_att_schar(
                       int ncid,
                       int varid,
                       string name,
                       sbyte[] value);

    [DllImport(NetcdfDllFile, CallingConvention = callingConvention)]
    // int nc_get_att_short(int ncid, int varid, const char *name, short *value);
    public static extern int nc_get_att_short(
                       int ncid,
                       int varid,
                       string name,
                       short[] value);

    [DllImport(NetcdfDllFile, CallingConvention = callingConvention)]
    // int nc_get_att_int(int ncid, int varid, const char *name, int *value);
    public static extern int nc_get_att_int(
                       int ncid,
                       int varid,
                       string name,
                       int[] value);

    [DllImport(NetcdfDllFile, CallingConvention = callingConvention)]
    // int nc_get_att_float(int ncid, int varid, const char *name, float *value);
    public static extern int nc_get_att_float(
                       int ncid,
                       int varid,
                       string name,
                       float[] value);

    [DllImport(NetcdfDllFile, CallingConvention = callingConvention)]
    // int nc_get_att_double(int ncid, int varid, const char *name, double *value);
    public static extern int nc_get_att_double(
                       int ncid,
                       int varid,
                       string name,
                       double[] value);

    [DllImport(NetcdfDllFile, CallingConvention = callingConvention)]
    // int nc_get_att_ubyte(int ncid, int varid, const char *name, unsigned char *value);
    public static extern int nc_get_att_ubyte(
                       int ncid,
                       int varid,
                       string name,
                       byte[] value);

    [DllImport(NetcdfDllFile, CallingConvention = callingConvention)]
    // int nc_get_att_ushort(int ncid, int varid, const char *name, unsigned short *value);
    public static extern int nc_get_att_ushort(
                       int ncid,
                       int varid,
                       string name,
                       ushort[] value);

    [DllImport(NetcdfDllFile, CallingConvention = callingConvention)]
    // int nc_get_att_uint(int ncid, int varid, const char *name, unsigned int *value);
    public static extern int nc_get_att_uint(
                       int ncid,
                       int varid,
                       string name,
                       uint[] value);

    [DllImport(NetcdfDllFile, CallingConvention = callingConvention)]
    // int nc_get_att_longlong(int ncid, int varid, const char *name, long long *value);
    public static extern int nc_get_att_longlong(
                       int ncid,
                       int varid,
                       string name,
                        long[] value);

    [DllImport(NetcdfDllFile, CallingConvention = callingConvention)]
    // int nc_get_att_ulonglong(int ncid, int varid, const char *name, unsigned long long *value);
    public static extern int nc_get_att_ulonglong(
                       int ncid,
                       int varid,
                       string name,
                       ulong[] value);

    /// <summary>
    /// value must point to an array of attribute-length pointers. The library fills each slot with
    /// a string it allocated, and those strings must later be released with nc_free_string.
    /// </summary>
    [DllImport(NetcdfDllFile, CallingConvention = callingConvention)]
    // int nc_get_att_string(int ncid, int varid, const char *name, char **value);
    public static extern int nc_get_att_string(
                       int ncid,
                       int varid,
                       string name,
                        nint value);

    /// <summary>
    /// Frees the len strings referenced by data. The pointer array itself stays owned by the
    /// caller.
    /// </summary>
    [DllImport(NetcdfDllFile, CallingConvention = callingConvention)]
    // int nc_free_string(size_t len, char **data);
    public static unsafe extern int nc_free_string(nint len, nint* data);

    /// <summary>
    /// size is the cache size in bytes and nelems is the number of chunk slots. preemption must lie
    /// between 0 and 1.
    /// </summary>
    [DllImport(NetcdfDllFile, CallingConvention = callingConvention)]
    // int nc_set_var_chunk_cache(int ncid, int varid, size_t size, size_t nelems, float preemption);
    public static extern int nc_set_var_chunk_cache(
                       int ncid,
                       int varid,
                       nint size,
                       nint nelems,
                       float preemption);

    /// <summary>
    /// ip must hold the whole variable: the product of the dimension lengths times Sizeof. For
    /// example, a 10 by 20 NC_FLOAT variable needs 10 * 20 * 4 = 800 bytes.
    /// </summary>
    [DllImport(NetcdfDllFile, CallingConvention = callingConvention)]
    // int nc_get_var(int ncid, int varid, void *ip);
    public static extern int nc_get_var(
                                        int ncid,
                                        int varid,
                                        nint ip);

    /// <summary>
    /// indexp needs one entry per dimension of the variable, and ip receives a single element.
    /// </summary>
    [DllImport(NetcdfDllFile, CallingConvention = callingConvention)]
    // int nc_get_var1(int ncid, int varid, const size_t *indexp, void *ip);
    public static extern int nc_get_var1(
                                        int ncid,
                                        int varid,
                                        nint[] indexp,
                                        nint ip);

    /// <summary>
    /// start and count each need one entry per dimension. For example, start {2, 0} with count {3,
    /// 5} reads 15 elements starting at row 2.
    /// </summary>
    [DllImport(NetcdfDllFile, CallingConvention = callingConvention)]
    // int nc_get_vara(int ncid, int varid, const size_t start[], const size_t count[], void *ip);
    public static extern int nc_get_vara(
                                        int ncid,
                                        int varid,
                                        nint[] startp,
                                        nint[] countp,
                                        nint ip);

    /// <summary>
    /// stride gives the step along each dimension. With start 0, count 4 and stride 3, indices 0,
    /// 3, 6 and 9 are read.
    /// </summary>
    [DllImport(NetcdfDllFile, CallingConvention = callingConvention)]
    // int nc_get_vars(int ncid, int varid, const size_t start[], const size_t count[], const ptrdiff_t stride[], void *ip);
    public static extern int nc_get_vars(
                       int ncid,
                       int varid,
                       nint[] startp,
                       nint[] countp,
                       nint[] stridep,
                       nint ip);

    /// <summary>
    /// imapp is passed as a plain nint so that zero can be given, which selects the default
    /// in-memory layout. The other three arrays are raw pointers, and the caller keeps them fixed
    /// during the call.
    /// </summary>
    [DllImport(NetcdfDllFile, CallingConvention = callingConvention)]
    // int nc_get_varm(int ncid, int varid, const size_t start[], const size_t count[], const ptrdiff_t stride[], const ptrdiff_t imap[], void *ip);
    public static unsafe extern int nc_get_varm(
                        int ncid,
                        int varid,
                        nint* startp,
                        nint* countp,
                        nint* stridep,
                        nint imapp,
                        nint ip);

    [DllImport(NetcdfDllFile, CallingConvention = callingConvention)]
    // int nc_put_var(int ncid, int varid, const void *op);
    public static extern int nc_put_var(
                                        int ncid,
                                        int varid,
                                        nint op);

    /// <summary>
    /// The write variants mirror the read ones. op must hold as many elements as the start, count
    /// and stride arrays select.
    /// </summary>
    [DllImport(NetcdfDllFile, CallingConvention = callingConvention)]
    // int nc_put_var1(int ncid, int varid, const size_t *indexp, const void *op);
    public static extern int nc_put_var1(
                                        int ncid,
                                        int varid,
                                        nint[] indexp,
                                        nint op);

    [DllImport(NetcdfDllFile, CallingConvention = callingConvention)]
    // int nc_put_vara(int ncid, int varid, const size_t start[], const size_t count[], const void *op);
    public static extern int nc_put_vara(
                                        int ncid,
                                        int varid,
                                        nint[] startp,
                                        nint[] countp,
                                        nint op);

    [DllImport(NetcdfDllFile, CallingConvention = callingConvention)]
    // int nc_put_vars(int ncid, int varid, const size_t start[], const size_t count[], const ptrdiff_t stride[], const void *op);
    public static extern int nc_put_vars(
                       int ncid,
                       int varid,
                       nint[] startp,
                       nint[] countp,
                       nint[] stridep,
                       nint op);

    [DllImport(NetcdfDllFile, CallingConvention = callingConvention)]
    // int nc_put_varm(int ncid, int varid, const size_t start[], const size_t count[], const ptrdiff_t stride[], const ptrdiff_t imap[], const void *op);
    public static extern int nc_put_varm(
                                        int ncid,
                                        int varid,
                                        nint[] startp,
                                        nint[] countp,
                                        nint[] stridep,
                                        nint[] imapp,
                                        nint op);

    [DllImport(NetcdfDllFile, CallingConvention = callingConvention)]
    // int nc_copy_var(int ncid_in, int varid_in, int ncid_out);
    public static extern int nc_copy_var(
                        int ncid_in,
                        int varid_in,
                        int ncid_out);

    [DllImport(NetcdfDllFile, CallingConvention = callingConvention)]
    // int nc_copy_att(int ncid_in, int varid_in, const char *name, int ncid_out, int varid_out);
    public static extern int nc_copy_att(
                        int ncid_in,
                        int varid_in,
                        string name,
                        int ncid_out,
                        int varid_out);

    [DllImport(NetcdfDllFile, CallingConvention = callingConvention)]
    // int nc_del_att(int ncid, int varid, const char *name);
    public static extern int nc_del_att(
                        int ncid,
                        int varid,
                        string name);

    // Writing
    [DllImport(NetcdfDllFile, CallingConvention = callingConvention)]
    // int nc_def_dim(int ncid, const char *name, size_t len, int *dimidp);
    public static extern int nc_def_dim(
                                        int ncid,
                                        string name,
                                        nint len,
                                        out int dimidp);

    /// <summary>
    /// dimidsp holds ndims ids with the slowest-varying dimension first. An ndims of 0 defines a
    /// scalar variable.
    /// </summary>
    [DllImport(NetcdfDllFile, CallingConvention = callingConvention)]
    // int nc_def_var(int ncid, const char *name, nc_type xtype, int ndims, const int *dimidsp, int *varidp);
    public static extern int nc_def_var(
                       int ncid,
                       string name,
                       NcType xtype,
                       int ndims,
                       int[] dimidsp,
                       out int varidp);

    /// <summary>
    /// Nonzero shuffle and deflate enable those filters, and deflate_level ranges from 0 to 9. This
    /// applies to netCDF-4 files only and must be called before leaving define mode.
    /// </summary>
    [DllImport(NetcdfDllFile, CallingConvention = callingConvention)]
    // int nc_def_var_deflate(int ncid, int varid, int shuffle, int deflate, int deflate_level);
    public static extern int nc_def_var_deflate(
                       int ncid,
                       int varid,
                       int shuffle,
                       int deflate,
                       int deflate_level);

    /// <summary>
    /// With NC_CHUNKED, chunksizesp needs one size per dimension of the variable. With
    /// NC_CONTIGUOUS the sizes are not used.
    /// </summary>
    [DllImport(NetcdfDllFile, CallingConvention = callingConvention)]
    // nc_def_var_chunking ( int 	ncid, int 	varid, int 	storage, const size_t * 	chunksizesp )
    public static extern int nc_def_var_chunking(
                               int ncid,
                               int varid,
                               int storage,
                               nint[] chunksizesp);

    /////// Helpers

    public static unsafe int Sizeof(NcType ncType)
    {
        switch (ncType)
        {
            case NcType.NC_SHORT:
            case NcType.NC_USHORT:
                return 2;
            case NcType.NC_BYTE:
            case NcType.NC_CHAR:
            case NcType.NC_UBYTE:
                return 1;
            case NcType.NC_INT:
            case NcType.NC_FLOAT:
            case NcType.NC_UINT:
                return 4;
            case NcType.NC_INT64:
            case NcType.NC_DOUBLE:
            case NcType.NC_UINT64:
                return 8;

            case NcType.NC_STRING:
                // NC_STRING values are stored as an array of char pointers, so each element is the
                // size of a native pointer. That is 8 bytes in a 64-bit process and 4 in a 32-bit
                // one, not the length of the text.
                return sizeof(nint);

            default:
                break;
        }

        // -1 marks a type with no fixed size here, such as a user-defined type. Check the result
        // before using it to size a buffer, or a negative byte count will result.
        return -1;
    }

    /// <summary>
    /// Translate <see cref="NcType"/> to type name in a string
    /// </summary>
    /// <param name="ncType"><see cref="NcType"/> as defined by NetCDF</param>
    /// <returns>type name in a string</returns>
    /// <exception cref="NotImplementedException"></exception>
    public static string TypeNameof(NcType ncType)
    {
        switch (ncType)
        {
            case NcType.NC_BYTE:
                return "byte";
            case NcType.NC_CHAR:
                return "char";
            case NcType.NC_SHORT:
                return "short";
            case NcType.NC_INT:
                return "int";
            case NcType.NC_FLOAT:
                return "float";
            case NcType.NC_DOUBLE:
                return "double";
            case NcType.NC_UBYTE:
                return "ubyte";
            case NcType.NC_USHORT:
                return "ushort";
            case NcType.NC_UINT:
                return "uint";
            case NcType.NC_INT64:
                return "int64";
            case NcType.NC_UINT64:
                return "uint64";
            case NcType.NC_STRING:
                return "string";

            default:
                break;
        }

        // Any value outside the twelve atomic types throws, including user-defined type ids.
        throw new NotImplementedException("no such ncType");
    }

    /// <summary>
    /// Translate our enum <see cref="NcType"/> to .NET <see cref="Type"/>
    /// </summary>
    /// <param name="ncType"><see cref="NcType"/> as defined by NetCDF</param>
    /// <returns>.NET <see cref="Type"/></returns>
    /// <exception cref="NotImplementedException"></exception>
    public static Type Typeof(NcType ncType)
    {
        switch (ncType)
        {
            case NcType.NC_BYTE:
                return typeof(sbyte);
            case NcType.NC_CHAR:
                // NC_CHAR maps to the 2-byte .NET char, while Sizeof reports 1 byte per element. A
                // buffer sized with Sizeof holds raw bytes, not a char array.
                return typeof(char);
            case NcType.NC_SHORT:
                return typeof(short);
            case NcType.NC_INT:
                return typeof(int);
            case NcType.NC_FLOAT:
                return typeof(float);
            case NcType.NC_DOUBLE:
                return typeof(double);
            case NcType.NC_UBYTE:
                return typeof(byte);
            case NcType.NC_USHORT:
                return typeof(ushort);
            case NcType.NC_UINT:
                return typeof(uint);
            case NcType.NC_INT64:
                return typeof(long);
            case NcType.NC_UINT64:
                return typeof(ulong);
            case NcType.NC_STRING:
                return typeof(string);

            default:
                break;
        }

        throw new NotImplementedException("no such ncType");
    }

    /// <summary>
    /// Translate C# <see cref="Type"/> to our enum <see cref="NcType"/>
    /// </summary>
    /// <param name="typeName">.NET <see cref="Type"/></param>
    /// <returns><see cref="NcType"/> as defined by NetCDF</returns>
    /// <exception cref="NotImplementedException"></exception>
    public static NcType NcTypeof(System.Type typeName)
    {
        // GetTypeCode reports an enum as its underlying integer code, so enums map to that
        // integer's NcType. A null type yields TypeCode.Empty and throws below.
        switch (Type.GetTypeCode(typeName))
        {
            // bool has no netCDF type, so it is written as NC_SHORT. Mapping back through Typeof
            // gives short, not bool, so the round trip does not restore the original type.
            case TypeCode.Boolean:
                // use short as workaround
                return NcType.NC_SHORT;
            case TypeCode.Byte:
                return NcType.NC_UBYTE;
            case TypeCode.SByte:
                return NcType.NC_BYTE;
            case TypeCode.Char:
                return NcType.NC_CHAR;
            case TypeCode.Int16:
                return NcType.NC_SHORT;
            case TypeCode.UInt16:
                return NcType.NC_USHORT;
            case TypeCode.Int32:
                return NcType.NC_INT;
            case TypeCode.Single:
                return NcType.NC_FLOAT;
            case TypeCode.Double:
                return NcType.NC_DOUBLE;
            case TypeCode.UInt32:
                return NcType.NC_UINT;
            case TypeCode.UInt64:
                return NcType.NC_UINT64;
            case TypeCode.Int64:
                return NcType.NC_INT64;
            case TypeCode.String:
                return NcType.NC_STRING;

            default:
                break;
        }

        throw new NotImplementedException("no corresponding ncType");
    }
}
