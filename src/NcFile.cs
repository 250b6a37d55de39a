/*
 * Wraps the netCDF-C library through the Api calls to open or create a netCDF file and mirror its
 * dimensions, global attributes and variables in memory. A file handle comes from Open or Create
 * and is stored in m_NcId. LoadDefinitions then fills the three lists from an opened file.
 * Alternatively, AddDimension, AddAttribute and AddVariable build them for a new file.
 * SaveDefinitions writes them in the order attributes, dimensions, variables, then leaves define
 * mode, and only after that can SaveVariableData write values. Each variable keeps one growable
 * unmanaged buffer for its reads and writes, freed when the variable is disposed. Every nonzero
 * library status is turned into an InvalidOperationException by CheckError.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Linq;
using System.Text;


namespace NetcdfCs{

    /// <summary>
    /// Netcdf-C API wrapper
    /// </summary>
    public class NcFile : IDisposable
    {

        #region class definition

        /// <summary>
        /// Guards Dispose(bool) so that Close and the disposal of the variables happen at most
        /// once, whether the call comes from Dispose() or from the finalizer.
        /// </summary>
        private bool m_Disposed;

        #region protected field ---

        /// <summary>
        /// Sentinel -1 with three uses: m_NcId holds it while no file is connected, a variable
        /// built in memory carries it as VarId until its definition is saved, and it is passed as
        /// the variable id when reading or writing global attributes.
        /// </summary>
        protected const int NcIdNotUsed = -1;
        /// <summary>
        /// Set only by Create and read by SaveDefinitions for the netCDF-4 switch and the
        /// compression level; after Open it stays default(Options), so IsNetCDF4 is false and
        /// CompressionLevel is 0.
        /// </summary>
        private Options m_Options;

        /// <summary>
        /// In-memory dimension list; a dimension's position in it is used as its id by AddVariable
        /// and LoadDefinition. It is null until Open, Create or LoadDefinitions runs.
        /// </summary>
        protected List<Dimension> m_Dimensions;
        /// <summary>
        /// Variables in definition order; SaveDefinitions and SaveVariableData walk this list, and
        /// Dispose disposes each entry.
        /// </summary>
        protected List<GenericVariable> m_Variables;
        /// <summary>
        /// Global attributes only; attributes that belong to a variable live in that variable's
        /// Attributes list.
        /// </summary>
        protected List<GenericAttribute> m_Attributes;
        /// <summary>
        /// Handle returned by nc_open or nc_create; every file-level call checks it against
        /// NcIdNotUsed before using it.
        /// </summary>
        protected int m_NcId = NcIdNotUsed;
        /// <summary>
        /// Filled by LoadDefinitions from nc_inq, which reports -1 when the file has no unlimited
        /// dimension; the -1 initial value therefore also means "not loaded yet".
        /// </summary>
        private int m_UnlimitedDimId = -1;

        #endregion

        #region Constructor, Destructor, IDispose.

        /// <summary>
        /// Constructor.
        /// </summary>
        public NcFile()
        {
        }

        /// <summary>
        /// Implementation of IDisposable.
        /// </summary>
        public void Dispose()
        {
            // Runs the shared cleanup, then tells the GC not to run the finalizer, because the
            // file is already closed and the buffers are freed.
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Dispose().
        /// </summary>
        /// <param name="disposing"> Set to true if called from Dispose(). false if called from destructor.</param>
        private void Dispose(bool disposing)
        {
            // Second and later calls do nothing. If Close throws, m_Disposed stays false and the
            // variables are not disposed.
            if (!m_Disposed)
            {
                // Closes the netCDF handle first; Close is a no-op when no file is connected.
                Close();
                if (m_Variables != null)
                {
                    foreach (GenericVariable v in m_Variables)
                    {
                        // Each variable frees its own unmanaged buffer here; the lists themselves
                        // are kept.
                        v.Dispose();
                    }
                }
                m_Disposed = true;
            }
        }

        ~NcFile()
        {
            // Finalizer path, reached only when Dispose() was never called.
            Dispose(false);
        }

        #endregion ---
        #endregion class definition

        #region public vars and functions ---

        /// <summary>
        /// Netcdf-Cで扱うnc_idデータの取得
        /// </summary>
        public int NcId { get { return m_NcId; } }

        /// <summary>
        /// ファイルパス
        /// </summary>
        public string FilePath { get; private set; }

        /// <summary>
        /// ファイルフォーマット
        /// </summary>
        public Api.FileFormat Format { get; private set; }

        /// <summary>
        ///Netcdfで保存されたファイルを開く
        /// ファイルは閲覧のみの用途
        /// このファイルでは編集はせず，閲覧だけ
        /// 編集をしたい場合は，Open()でファイルを開き，データを用意したのち，Create()で新規にファイルを作るのが良いだろう.
        /// </summary>
        /// <param name="filePath"></param>
        public void Open(string filepath)
        {
            // Opens with Api.FileMode.NoWrite, so any later define or put call on this handle is
            // rejected by the library and surfaces through CheckError.
            Open(filepath, Api.FileMode.NoWrite);
        }

        /// <summary>
        /// Nころでファイルを開く
        /// 新規作成するときは Create()を利用すること
        /// </summary>
        /// <param name="filepath">操作対象のファイル</param>
        /// <param name="mode">操作モード</param>
        public void Open(string filepath, Api.FileMode mode)
        {
            // One object is bound to at most one file; Close must run before Open or Create can be
            // called again.
            if (m_NcId != NcIdNotUsed)
            {
                throw new InvalidOperationException("object is already connected to file.");
            }

            // On failure CheckError throws before m_NcId is assigned, so the object stays
            // unconnected.
            CheckError(Api.nc_open(filepath, mode, out int ncid));
            m_NcId = ncid;
            FilePath = filepath;

            // The format is queried from the file rather than assumed; GetUnlimitedDimensionIds
            // later branches on it.
            CheckError(Api.nc_inq_format(ncid, out int tmp));
            Format = (Api.FileFormat)tmp;
            // The lists are reset to empty here, so nothing from the file is visible until
            // LoadDefinitions is called.
            m_Attributes = new List<GenericAttribute>();
            m_Dimensions = new List<Dimension>();
            m_Variables = new List<GenericVariable>();
        }

        /// <summary>
        /// Create Netcdf file.
        /// </summary>
        /// <param name="filepath"> Output netcdf file path.</param>
        /// <param name="isNetCDF4">Output file type is netcdf4(true) or netcdf3-classic(false)</param>
        /// <param name="forceOverwrite">Force overwrint existing file or not.</param>
        /// <param name="compressionLevel">When isNetCDF4 == True, compression level of netcdf4. compression=6 is appropreate value.</param>
        public void Create(string filepath, bool isNetCDF4, bool forceOverwrite, int compressionLevel)
        {
            // Packs the flags into Options and defers to the Options overload, which starts with
            // empty definitions.
            var options = new Options(isNetCDF4, forceOverwrite, compressionLevel);
            Create(filepath, options);
        }
        public void Create(string filepath)
        {
            // Defaults: netCDF-4 classic model, overwrite an existing file, deflate level 6.
            Create(filepath, true, true, 6);
        }
        public void Create(string filepath, Options options)
        {
            // Starts with empty definition lists.
            Create(filepath, options, true);
        }
        public void Create(string filepath, Options options, bool initializeDefinitions)
        {
            // Same single-file rule as in Open.
            if (m_NcId != NcIdNotUsed)
            {
                throw new InvalidOperationException("object is already connected to file.");
            }
            // Kept for SaveDefinitions, which needs the format and compression level when it
            // defines variables.
            m_Options = options;
            int flg;
            // Clobber flag: when overwriting is off, nc_create fails on an existing path and
            // CheckError throws.
            if (m_Options.ForceOverwrite)
            {
                flg = (int)Api.CreateModeFlag.OverwriteEnable; // NC_CLOBBER
            }
            else
            {
                flg = (int)Api.CreateModeFlag.OverwriteDisable; // NC_NOCLOBBER
            }

            if (m_Options.IsNetCDF4)
            {
                // Requests the netCDF-4 format restricted to the classic data model. Format is set
                // from this choice, not queried from the file.
                flg |= (int)Api.CreateModeFlag.WriteNetcdf4 // NC_NETCDF4
                    | (int)Api.CreateModeFlag.Classic; //NC_CLASSIC_MODEL                
                Format = Api.FileFormat.Netcdf4Classic;
            }
            else
            {
                Format = Api.FileFormat.Classic;
            }

            // nc_create leaves the new file in define mode, so SaveDefinitions can define items
            // without calling BeginRedefine.
            CheckError(Api.nc_create(filepath, flg, out int ncid));
            m_NcId = ncid;
            FilePath = filepath;

            // Passing false keeps whatever lists the object already holds. Close does not clear
            // them, so definitions read by Open and LoadDefinitions can be written into the newly
            // created file.
            if (initializeDefinitions)
            {
                m_Attributes = new List<GenericAttribute>();
                m_Dimensions = new List<Dimension>();
                m_Variables = new List<GenericVariable>();
            }
        }


        /// <summary>
        /// ファイルを閉じる
        /// </summary>
        public void Close()
        {
            // Calling Close on an unconnected object does nothing. If nc_close fails, CheckError
            // throws and the handle is not reset.
            if (m_NcId != NcIdNotUsed)
            {
                CheckError(Api.nc_close(m_NcId));
                m_NcId = NcIdNotUsed;
                // FilePath becomes empty, so a later Dump prints an empty file name.
                FilePath = "";
            }
        }


        /// <summary>
        /// グローバル属性を追加
        /// Create()の次に呼ぶ
        /// </summary>
        public GenericAttribute AddAttribute(string name, NcType type, object data)
        {
            // Only records the attribute in memory; SaveDefinitions writes it. m_Attributes must
            // already exist, which Open, Create or LoadDefinitions ensures.
            GenericAttribute att = GenericAttribute.Create(name, type, data);
            m_Attributes.Add(att);
            return att;
        }

        /// <summary>
        /// Remove Attribute from the variable with specified varId.
        /// </summary>
        /// <param name="varId">VarId of the variable the attribute is removed from.</param>
        public void RemoveAttribute(int varId, string name)
        {

            // Works on the in-memory variable only; the file is untouched (see
            // RemoveAttributeFromFile). An unknown varId is silently ignored.
            var i = m_Variables.FindIndex(v => v.VarId == varId);

            if (i != -1)
            {
                m_Variables[i].RemoveAttribute(name);
            }
        }

        /// <summary>
        /// Records the dimension in memory only; nothing reaches the file until SaveDefinitions.
        /// </summary>
        public Dimension AddDimension(string name, int length)
        {
            // The provisional DimId is the list position, so ids are 0, 1, 2… in order of
            // addition; Dimension.Save later overwrites it with the id the library returns.
            var dim = new Dimension(name, length, m_Dimensions.Count());
            m_Dimensions.Add(dim);
            return dim;
        }

        /// <summary>
        /// Add Variable with macking "shape" array.
        /// </summary>
        /// <param name="name"></param>
        /// <param name="type"></param>
        /// <param name="dimIds">macking "shape" array. For sorting dimension by returning Dump()</param>
        /// <returns></returns>
        public GenericVariable AddVariable(string name, NcType type, int dimIds)
        {
            // Wraps the single id in a one-element array, giving a rank-1 variable.
            int[] d = { dimIds };
            return AddVariable(name, type, d);
        }

        /// <summary>
        /// Add Variable with macking "shape" array.
        /// </summary>
        /// <param name="name"></param>
        /// <param name="type"></param>
        /// <param name="dimIds">macking "shape" array. For sorting dimension by returning Dump()</param>
        /// <returns></returns>
        public GenericVariable AddVariable(string name, NcType type, int[] dimIds)
        {
            // Create sets VarId to NcIdNotUsed and the element type from the NcType; the variable
            // is listed before its shape is set.
            GenericVariable v = GenericVariable.Create(type);

            m_Variables.Add(v);
            v.Name = name;
            Dimension[] dims = new Dimension[dimIds.Length];

            for (int i = 0; i < dims.Length; i++)
            {
                // dimIds are positions in m_Dimensions and also fix the variable's dimension
                // order. For example, with time at 0 and lat at 1, dimIds {1, 0} gives the shape
                // (lat, time); an id past the list end throws ArgumentOutOfRangeException.
                dims[i] = m_Dimensions[dimIds[i]];
            }

            // SetDimensions derives Length, TotalLength and ChunkSizes from these dimensions.
            v.SetDimensions(dimIds, dims);

            return v;
        }

        /// <summary>
        /// Replaces a variable's shape in memory and recomputes its lengths and chunk sizes. It has
        /// no effect on a definition already written to the file.
        /// </summary>
        public void ChangeVariableShape(int varId, int[] dimIds)
        {
            // Variables that have not been saved all carry VarId NcIdNotUsed, so a lookup with
            // that value matches the first of them.
            int i = m_Variables.FindIndex(v => v.VarId == varId);
            if (i != -1)
            {
                var dims = new Dimension[dimIds.Length];
                for (int j = 0; j < dims.Length; j++)
                {
                    dims[j] = m_Dimensions[dimIds[j]];
                }

                m_Variables[i].SetDimensions(dimIds, dims);
            }
        }

        /// <summary>
        /// Drops the variable from the in-memory list only, so it is neither defined nor written by
        /// the later Save calls.
        /// </summary>
        public void RemoveVariable(int varId)
        {
            int i = m_Variables.FindIndex(v => v.VarId == varId);
            if (i != -1)
            {
                m_Variables.RemoveAt(i);
            }
        }

        /// <summary>
        /// Stores the array reference on the variable; no copy is made, so later changes to the
        /// caller's array show up when the data is saved.
        /// </summary>
        public void AddVariableData(GenericVariable v, object data)
        {
            v.Values = data;
        }

        /// <summary>
        /// Writes everything kept in memory into the connected file, which must be in define mode.
        /// That holds right after Create; for a file from Open, call BeginRedefine first.
        /// </summary>
        public void SaveDefinitions()
        {
            if (m_NcId == NcIdNotUsed)
            {
                throw new InvalidOperationException("file not opend.");
            }

            // Global attributes use NcIdNotUsed as the variable id.
            foreach (GenericAttribute a in m_Attributes)
            {
                a.Save(m_NcId, varId: NcIdNotUsed);
            }

            // Dimensions are defined before variables because nc_def_var needs their ids; each
            // Save stores the library's id in DimId, and the out value is discarded.
            foreach (Dimension d in m_Dimensions)
            {
                d.Save(m_NcId, out int dimId);
            }

            // Each variable's definition also writes that variable's attributes and, for netCDF-4,
            // its chunking and deflate settings.
            foreach (GenericVariable v in m_Variables)
            {
                v.SaveDefinition(m_NcId, out int varId, m_Options.IsNetCDF4, m_Options.CompressionLevel);
            }
            // Leaves define mode; SaveVariableData must come after this call because data cannot
            // be written while the file is in define mode.
            EndDefinition();
        }

        /// <summary>
        /// Writes each variable's whole Values array with nc_put_var. Each variable needs a VarId
        /// from SaveDefinitions and at least TotalLength values, or its copy into the unmanaged
        /// buffer throws.
        /// </summary>
        public void SaveVariableData()
        {
            foreach (GenericVariable v in m_Variables)
            {
                v.SaveData(m_NcId);
            }
        }

        /// <summary>
        /// start definition.
        /// this is optional, but if you do redefinition, you must call this.
        /// </summary>
        public void BeginRedefine()
        {
            // Needed before defining or deleting anything in a file that has left define mode,
            // such as a file from Open or one after SaveDefinitions.
            if (m_NcId == NcIdNotUsed)
            {
                throw new InvalidOperationException("file not opend.");
            }

            CheckError(Api.nc_redef(m_NcId));
        }

        /// <summary>
        /// End definition mode.
        /// </summary>
        public void EndDefinition()
        {
            if (m_NcId == NcIdNotUsed)
            {
                throw new InvalidOperationException("file not opend.");
            }
            // Must be paired with an earlier BeginRedefine; SaveDefinitions calls it itself.
            CheckError(Api.nc_enddef(m_NcId));
        }

        /// <summary>
        /// Load definitions( Dimensions,GlobalAttributes, Variables, and attributes ) from Netcdf file.
        /// </summary>
        public void LoadDefinitions()
        {
            // There is no open-file check here: with m_NcId at NcIdNotUsed, nc_inq reports an
            // error and CheckError throws. The counts drive the three loops below.
            CheckError(Api.nc_inq(m_NcId, out int ndims, out int nvars, out int ngatt, out int unlimdimid));
            // Kept for GetUnlimitedDimensionIds; -1 from the library means there is no unlimited
            // dimension.
            m_UnlimitedDimId = unlimdimid;
            m_Attributes = new List<GenericAttribute>();
            for (int i = 0; i < ngatt; i++)
            {
                // Global attributes are read by index 0..ngatt-1, with NcIdNotUsed as the variable
                // id.
                m_Attributes.Add(GenericAttribute.Load(m_NcId, NcIdNotUsed, i));
            }

            m_Dimensions = new List<Dimension>();
            for (int i = 0; i < ndims; i++)
            {
                // Dimensions are read by id 0..ndims-1 and appended in that order, so list
                // position equals dimension id. LoadDefinition relies on this when it maps a
                // variable's ids to Dimension objects.
                m_Dimensions.Add(Dimension.Load(m_NcId, i));

            }
            m_Variables = new List<GenericVariable>();
            for (int i = 0; i < nvars; i++)
            {
                // Variables must come after dimensions because each one looks up its dimensions in
                // m_Dimensions.
                m_Variables.Add(GenericVariable.LoadDefinition(m_NcId, i, m_Dimensions));

            }
        }

        /// <summary>
        /// dump file information
        /// </summary>
        /// <returns>file information</returns>
        public string Dump()
        {
            // Builds a CDL-style header text from the in-memory lists only; no library call is
            // made, so it reflects whatever was loaded or added.
            StringBuilder sb = new StringBuilder();

            // Only the bare file name is printed; for example "/data/sample.nc" gives "netcdf
            // sample {".
            sb.Append("netcdf ").Append(Path.GetFileNameWithoutExtension(FilePath)).Append(" {\n");

            sb.Append("dimensions:\n");
            foreach (Dimension d in m_Dimensions)
            {
                // Each dimension line reads like "  time = 12;".
                sb.Append("  ").Append(d.Dump());
            }

            sb.Append("variables:\n");
            foreach (GenericVariable v in m_Variables)
            {
                // Each variable contributes its declaration line followed by its own attribute
                // lines.
                sb.Append("  ").Append(v.Dump());
            }

            sb.Append("// global attributes:\n");
            foreach (GenericAttribute att in m_Attributes)
            {
                // Global attribute lines start with ':' and carry no variable name.
                sb.Append("  ").Append(att.Dump());
            }

            sb.Append("}\n");

            return sb.ToString();
        }

        /// <summary>
        /// This function throw an exception using ERRNO if error code indecates an error during run.
        /// </summary>
        /// <param name="errorCode"></param>
        public static void CheckError(int errorCode)
        {

            // A value with no matching enum member still converts; ToString then gives the bare
            // number, so the exception message is either the error name or the raw code.
            Api.ErrorCode errno = (Api.ErrorCode)errorCode;

            // Only NC_NOERR passes; any other status, including positive ones, throws.
            if (errno != Api.ErrorCode.NC_NOERR)
            {
                throw new InvalidOperationException(errno.ToString());
            }
        }

        

        /// <summary>
        /// Throws NullReferenceException if no list has been set up yet.
        /// </summary>
        public int GetDimensionCount()
        {
            return m_Dimensions.Count;
        }
        /// <summary>
        /// Get dimension of specified index.
        /// </summary>
        /// <param name="i"></param>
        /// <returns></returns>
        public Dimension GetDimension(int i)
        {
            // The index is the list position, which after LoadDefinitions equals the dimension id;
            // out of range throws ArgumentOutOfRangeException.
            return m_Dimensions[i];
        }

        /// <summary>
        /// Get dimension of specified name. If cannot found it, null is return.
        /// </summary>
        /// <param name="i"></param>
        /// <returns></returns>
        public Dimension GetDimension(string name)
        {
            // Returns the first dimension whose name matches exactly (ordinal, case-sensitive).
            int i = m_Dimensions.FindIndex(dim => dim.Name == name);

            if (i >= 0)
            {
                return m_Dimensions[i];
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Returns null when LoadDefinitions has not run or the file has no unlimited dimension.
        /// </summary>
        public int[] GetUnlimitedDimensionIds()
        {
            if (m_UnlimitedDimId == -1)
            {
                return null;
            }

            // netCDF-4 files may have several unlimited dimensions. The first nc_inq_unlimdims
            // call, with a null array, only reports the count; the second fills an array of that
            // size.
            if (Format == Api.FileFormat.Netcdf4Classic || Format == Api.FileFormat.Netcdf4)
            {
                Api.nc_inq_unlimdims(NcId, out int cnt, null);
                int[] ids = new int[cnt];
                Api.nc_inq_unlimdims(NcId, out cnt, ids);
                return ids;
            }
            else
            {
                // A classic-format file has at most one unlimited dimension, the one nc_inq
                // reported.
                int[] ids = { m_UnlimitedDimId };
                return ids;
            }

        }

        /// <summary>
        /// Counts in-memory variables, including ones added but not yet saved.
        /// </summary>
        public int GetVariableCount()
        {
            return m_Variables.Count;
        }

        /// <summary>
        /// Get variable of specified index.
        /// </summary>
        public GenericVariable GetVariable(int i)
        {
            return m_Variables[i];
        }

        /// <summary>
        /// Get variable of specified name. If cannot found it, null is return.
        /// </summary>
        public GenericVariable GetVariable(string name)
        {
            // First exact, case-sensitive name match wins.
            int i = m_Variables.FindIndex(v => v.Name == name);

            if (i >= 0)
            {
                return m_Variables[i];
            }
            else
            {
                return null;
            }
        }

        public int GetAttributeCount()
        {
            // Counts global attributes only.
            return m_Attributes.Count;
        }

        /// <summary>
        /// Get global attribute of specified index.
        /// </summary>
        public GenericAttribute GetAttribute(int i)
        {
            return m_Attributes[i];
        }

        /// <summary>
        /// Get global attribute of specified name. If cannot found it, null is return.
        /// </summary>
        public GenericAttribute GetAttribute(string name)
        {
            // Searches global attributes only; per-variable attributes are reached through
            // GenericVariable.GetAttribute.
            int i = m_Attributes.FindIndex(att => att.Name == name);

            if (i >= 0)
            {
                return m_Attributes[i];
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Deletes the attribute in the file given by ncId, not necessarily m_NcId, and leaves the
        /// in-memory lists unchanged. The file must be in define mode for nc_del_att.
        /// </summary>
        public void RemoveAttributeFromFile(int ncId, int varId, string attrName)
        {
            // The name is checked where varId points: the loaded global attributes for NC_GLOBAL,
            // else the attributes of the loaded variable with that VarId.
            var attr = (varId == Api.NC_GLOBAL)
                ? GetAttribute(attrName)
                : m_Variables.Find(v => v.VarId == varId)?.GetAttribute(attrName);
            // Deletion is attempted only when the name is known in memory; an unknown variable or
            // attribute name throws ArgumentOutOfRangeException instead.
            if (attr != null)
            {
                CheckError(Api.nc_del_att(ncId, varId, attrName));
                return;
            }
            throw new ArgumentOutOfRangeException($"in RemoveAttribute(), attrName={attrName} not found.");
        }

        /// <summary>
        /// Writes the attribute straight into the file with the given ids, without adding it to any
        /// in-memory list; a null attribute is ignored.
        /// </summary>
        public void AddAttributeToFile(int ncId, int varId, GenericAttribute attr)
        {
            if (attr != null)
            {
                attr.Save(ncId, varId);
            }
        }

        /// <summary>
        /// dimension clas
        /// </summary>
        public class Dimension
        {
            /// <summary>
            /// Get dimension length.
            /// </summary>
            public int Length { get; }
            /// <summary>
            /// Get dimension name.
            /// </summary>
            public string Name { get; }
            /// <summary>
            /// Settable because Save replaces the provisional id assigned by AddDimension with the
            /// id returned by nc_def_dim.
            /// </summary>
            public int DimId { get; set; }

            /// <summary>
            /// Show dimension information.
            /// </summary>
            /// <returns>Dimension information</returns>
            public string Dump()
            {
                // Produces a line such as "lat = 180;\n".
                StringBuilder sb = new StringBuilder(Name);
                return sb.Append(" = ").Append(Length).Append(";\n").ToString();
            }

            /// <summary>
            /// Save
            /// </summary>
            /// <param name="ncId"></param>
            internal void Save(int ncId, out int dimId)
            {
                // DimId is assigned before the status is checked, so it holds the out value even
                // when nc_def_dim failed and CheckError then throws.
                int status = Api.nc_def_dim(ncId, Name, Length, out dimId);
                this.DimId = dimId;
                CheckError(status);
            }

            public static Dimension Load(int ncId, int dimId)
            {
                // The name buffer holds NC_MAX_NAME characters, enough for any netCDF name.
                var name = new StringBuilder(Api.NC_MAX_NAME);

                // The length arrives as a native-sized integer; ToInt32 throws OverflowException
                // for a length above int.MaxValue.
                CheckError(Api.nc_inq_dim(ncId, dimId, name, out nint length));

                return new Dimension(name.ToString(), length.ToInt32(), dimId);
            }

            /// <summary>
            /// dimId is stored as given; AddDimension passes the list position and Load passes the
            /// file's id.
            /// </summary>
            public Dimension(string name, int length, int dimId)
            {
                Name = name;
                Length = length;
                DimId = dimId;
            }
        }

        /// <summary>
        /// Type-independent face of an attribute: callers work with object values, while
        /// Attribute&lt;T&gt; stores a T[] chosen from the NcType.
        /// </summary>
        public abstract class GenericAttribute
        {
            #region public field and properties

            public string Name { get; set; }

            public NcType Type { get; set; }

            /// <summary>
            /// Number of elements in the stored array; for NC_CHAR built by Create this includes
            /// the trailing zero byte.
            /// </summary>
            public abstract int Length { get; }

            /// <summary>
            /// Always an array; the setter in Attribute&lt;T&gt; casts to T[], so a scalar must be
            /// wrapped first, as Create does.
            /// </summary>
            public abstract object Values { get; set; }

            #endregion
            #region public methods

            public abstract void SetValue(int index, object value);
            public abstract object GetValue(int index);

            /// <summary>
            /// Maps the netCDF type to the managed element type. NC_BYTE is stored as sbyte, while
            /// NC_CHAR and NC_UBYTE are both stored as byte; any other type throws
            /// NotImplementedException.
            /// </summary>
            public static GenericAttribute Create(NcType type)
            {
                GenericAttribute v;

                switch (type)
                {
                    case NcType.NC_BYTE:
                        v = new Attribute<sbyte>();
                        break;
                    case NcType.NC_CHAR:
                        v = new Attribute<byte>();
                        break;
                    case NcType.NC_SHORT:
                        v = new Attribute<short>();
                        break;
                    case NcType.NC_INT:
                        v = new Attribute<int>();
                        break;
                    case NcType.NC_FLOAT:
                        v = new Attribute<float>();
                        break;
                    case NcType.NC_DOUBLE:
                        v = new Attribute<double>();
                        break;
                    case NcType.NC_UBYTE:
                        v = new Attribute<byte>();
                        break;
                    case NcType.NC_USHORT:
                        v = new Attribute<ushort>();
                        break;
                    case NcType.NC_UINT:
                        v = new Attribute<uint>();
                        break;
                    case NcType.NC_INT64:
                        v = new Attribute<long>();
                        break;
                    case NcType.NC_UINT64:
                        v = new Attribute<ulong>();
                        break;
                    case NcType.NC_STRING:
                        v = new Attribute<string>();
                        break;
                    default:
                        throw new NotImplementedException();
                }

                // The type is recorded separately because NC_CHAR and NC_UBYTE share the same
                // storage class and only Type tells them apart.
                v.Type = type;
                return v;
            }

            public static GenericAttribute Create(string name, NcType ncType, object data)
            {

                // Because Create(type) runs first, an unmapped type throws NotImplementedException
                // before the NC_STRING check below is reached.
                var v = Create(ncType);

                if (ncType == NcType.NC_STRING)
                {
                    throw new NotImplementedException("not supprted data type: NC_STRING");
                }


                if (ncType == NcType.NC_CHAR)
                {
                    // Text is stored as UTF-8 bytes plus a zero terminator; for example "abc"
                    // becomes {0x61, 0x62, 0x63, 0x00}, four elements. A null or non-string value
                    // yields just the single zero byte.
                    data = Encoding.UTF8.GetBytes((data as string) + '\0');
                }
                else
                {
                    // A single boxed number is wrapped into a one-element array. Unboxing needs
                    // the exact type, so an int passed with NC_FLOAT throws InvalidCastException;
                    // types other than these five throw NotImplementedException.
                    if (data.GetType().IsPrimitive)
                    {
                        switch (ncType)
                        {
                            case NcType.NC_BYTE: data = new byte[] { (byte)data };
                                break;
                            case NcType.NC_SHORT: data = new short[] { (short)data };
                                break;
                            case NcType.NC_INT: data = new int[] { (int)data };
                                break;
                            case NcType.NC_FLOAT: data = new float[] { (float)data };
                                break;
                            case NcType.NC_DOUBLE: data = new double[] { (double)data };
                                break;
                            default: throw new NotImplementedException();
                        }

                    }
                    else if (data.GetType().IsArray)
                    {
                        // An array passes through as-is after a runtime cast check against the
                        // type listed for ncType.
                        switch (ncType)
                        {
                            case NcType.NC_BYTE: data = (byte[])data;
                                break;
                            case NcType.NC_SHORT: data = (short[])data;
                                break;
                            case NcType.NC_INT: data = (int[])data;
                                break;
                            case NcType.NC_FLOAT: data = (float[])data;
                                break;
                            case NcType.NC_DOUBLE: data = (double[])data;
                                break;
                            default: throw new NotImplementedException();
                        }
                    }
                    else
                    {
                        throw new NotImplementedException($"not supprted data.type = {data.GetType()}. data.GetType().IsPrimitive = {data.GetType().IsPrimitive}, data.GetType().IsArray = {data.GetType().IsArray}.");
                    }
                }


                // Name and values are set last, after all type checks have passed.
                v.Name = name;
                v.Values = data;

                return v;
            }

            #endregion
            #region internal methods

            /// <summary>
            /// The parameterless Save has an empty body in Attribute&lt;T&gt;; writing to a file
            /// goes through Save(ncId, varId).
            /// </summary>
            public abstract void Save();

            internal void Save(int ncId, int varId)
            {

                // Scratch buffer of Length elements of the netCDF type's size; three doubles, for
                // example, need 24 bytes. It is freed right after nc_put_att.
                nint p = Marshal.AllocHGlobal(Length * Api.Sizeof(Type));

                // Unsigned and signed types of the same size share one Marshal.Copy overload. The
                // runtime lets such arrays be viewed as each other through object, so ushort[]
                // passes as short[] and the bits are copied unchanged.
                switch (Type)
                {
                    case NcType.NC_BYTE:
                        Marshal.Copy(Values as byte[], 0, p, Length);
                        break;
                    case NcType.NC_CHAR:
                        Marshal.Copy(Values as byte[], 0, p, Length);
                        break;
                    case NcType.NC_SHORT:
                        Marshal.Copy(Values as short[], 0, p, Length);
                        break;
                    case NcType.NC_INT:
                        Marshal.Copy(Values as int[], 0, p, Length);
                        break;
                    case NcType.NC_FLOAT:
                        Marshal.Copy(Values as float[], 0, p, Length);
                        break;
                    case NcType.NC_DOUBLE:
                        Marshal.Copy(Values as double[], 0, p, Length);
                        break;

                    case NcType.NC_UBYTE:
                        Marshal.Copy(Values as byte[], 0, p, Length);
                        break;
                    case NcType.NC_USHORT:
                        Marshal.Copy(Values as short[], 0, p, Length);
                        break;
                    case NcType.NC_UINT:
                        Marshal.Copy(Values as int[], 0, p, Length);
                        break;

                    case NcType.NC_INT64:
                        Marshal.Copy(Values as long[], 0, p, Length);
                        break;
                    case NcType.NC_UINT64:
                        Marshal.Copy(Values as long[], 0, p, Length);
                        break;

                    default: throw new NotImplementedException();
                }

                // The status is checked only after FreeHGlobal, so the buffer is released even
                // when nc_put_att fails.
                var status = Api.nc_put_att(ncId, varId, Name, Type, Length, p);
                Marshal.FreeHGlobal(p);
                CheckError(status);
            }

            /// <summary>
            /// Reads one attribute by position: its name comes from the index, then its type and
            /// length from the name, then a typed read fills a new array.
            /// </summary>
            public static unsafe GenericAttribute Load(int ncId, int varId, int attrId)
            {

                // Buffer sized NC_MAX_NAME, the library's limit for any name.
                var n = new StringBuilder(Api.NC_MAX_NAME);

                CheckError(Api.nc_inq_attname(ncId, varId, attrId, n));

                var name = n.ToString();

                CheckError(Api.nc_inq_att(ncId, varId, name,
                                                out NcType type, out nint lenp));

                // Element count; ToInt32 throws OverflowException if it exceeds int.MaxValue.
                int length = lenp.ToInt32();

                // Create(type) throws for types it does not map, so the switch below only sees the
                // types listed there.
                GenericAttribute v = Create(type);

                v.Name = name;

                switch (type)
                {
                    case NcType.NC_BYTE:
                        {
                            var val = new sbyte[length];
                            CheckError(Api.nc_get_att_schar(ncId, varId, name, val));
                            v.Values = val;
                            break;
                        }
                    case NcType.NC_UBYTE:
                        {
                            var val = new byte[length];
                            CheckError(Api.nc_get_att_ubyte(ncId, varId, name, val));
                            v.Values = val;
                            break;
                        }
                    case NcType.NC_CHAR:
                        {
                            var val = new byte[length];
                            CheckError(Api.nc_get_att_text(ncId, varId, name, val));
                            v.Values = val;
                            break;
                        }
                    case NcType.NC_SHORT:
                        {
                            short[] val = new short[length];
                            CheckError(Api.nc_get_att_short(ncId, varId, name, val));
                            v.Values = val;
                            break;
                        }
                    case NcType.NC_USHORT:
                        {
                            var val = new ushort[length];
                            CheckError(Api.nc_get_att_ushort(ncId, varId, name, val));
                            v.Values = val;
                            break;
                        }
                    case NcType.NC_INT:
                        {
                            var val = new int[length];
                            CheckError(Api.nc_get_att_int(ncId, varId, name, val));
                            v.Values = val;
                            break;
                        }
                    case NcType.NC_UINT:
                        {
                            var val = new uint[length];
                            CheckError(Api.nc_get_att_uint(ncId, varId, name, val));
                            v.Values = val;
                            break;
                        }
                    case NcType.NC_FLOAT:
                        {
                            var val = new float[length];
                            CheckError(Api.nc_get_att_float(ncId, varId, name, val));
                            v.Values = val;
                            break;
                        }
                    case NcType.NC_DOUBLE:
                        {
                            var val = new double[length];
                            CheckError(Api.nc_get_att_double(ncId, varId, name, val));
                            v.Values = val;
                            break;
                        }

                    case NcType.NC_INT64:
                        {
                            var val = new long[length];
                            CheckError(Api.nc_get_att_longlong(ncId, varId, name, val));
                            v.Values = val;
                            break;
                        }
                    case NcType.NC_UINT64:
                        {
                            var val = new ulong[length];
                            CheckError(Api.nc_get_att_ulonglong(ncId, varId, name, val));
                            v.Values = val;
                            break;
                        }
                    // String attributes come back as an array of library-allocated char pointers,
                    // one per element, so a pointer array of len slots is allocated here.
                    case NcType.NC_STRING:
                        {
                            CheckError(Api.nc_inq_attlen(ncId, varId, name, out nint lnp));
                            int len = lnp.ToInt32();

                            nint tmp = Marshal.AllocHGlobal(len * nint.Size);

                            CheckError(Api.nc_get_att_string(ncId, varId, name, tmp));

                            string[] val = new string[len];

                            for (int i = 0; i < len; i++)
                            {
                                // Reads the i-th pointer at offset i × pointer size and copies the
                                // text into a managed string before the library memory is
                                // released.
                                nint* s = (nint*)nint.Add(tmp, i * nint.Size);
                                val[i] = Marshal.PtrToStringAnsi(*s);
                            }

                            // nc_free_string releases the strings the library allocated; only
                            // after that is the pointer array freed with FreeHGlobal.
                            CheckError(Api.nc_free_string(lnp, (nint*)tmp));
                            Marshal.FreeHGlobal(tmp);
                            v.Values = val;
                            break;
                        }

                }

                return v;
            }

            /// <summary>
            /// Deletes by this attribute's Name in the given file and variable; the file must be in
            /// define mode.
            /// </summary>
            internal void Remove(int ncId, int varId)
            {
                CheckError(Api.nc_del_att(ncId, varId, Name));
            }

            public abstract string Dump();
            #endregion
        }

        protected class Attribute<T> : GenericAttribute
        {
            /// <summary>
            /// Null until Values is set, so Length, GetValue and Dump throw NullReferenceException
            /// before then.
            /// </summary>
            private T[] m_Data;
            public override int Length { get { return m_Data.Length; } }

            /// <summary>
            /// Stores the array reference itself; the caller's array and this attribute share the
            /// data.
            /// </summary>
            public override object Values { get { return m_Data; } set { m_Data = (T[])value; } }


            public override void SetValue(int index, object value)
            {
                // Unboxing cast: the value must be a boxed T, and index must lie inside the
                // current array.
                m_Data[index] = (T)value;
            }


            public override object GetValue(int index)
            {
                return m_Data[index];
            }


            public override string Dump()
            {
                StringBuilder sb = new StringBuilder();
                sb.Append(":").Append(Name).Append(" = ");

                if (Type == NcType.NC_CHAR)
                {
                    // Text ends at the first zero byte, or at the array end if there is none; for
                    // example {0x61, 0x62, 0x00} prints as "ab".
                    int idx = Array.IndexOf((object)m_Data as byte[], (byte)0);
                    if (idx == -1)
                    {
                        idx = m_Data.Length;
                    }
                    // The quoted text is followed by ';', then " // " and the type name from
                    // Api.TypeNameof.
                    sb.Append('"').Append(Encoding.UTF8.GetString((object)m_Data as byte[], index: 0, idx)).Append('"').Append(";").Append(" // ").Append(Api.TypeNameof(Type)).Append("\n");
                }
                else
                {
                    // Numbers are comma-joined without spaces; for example {1, 2, 3} prints as
                    // "1,2,3".
                    sb.Append(String.Join<T>(",", m_Data)).Append(";").Append(" // ").Append(Api.TypeNameof(Type)).Append("\n");
                }
                return sb.ToString();
            }


            public override void Save()
            {
            }
        }
        /// <summary>
        /// Netcdf Variable class
        /// API returns Variable class using this class.
        /// </summary>
        public abstract class GenericVariable : IDisposable
        {
            #region public field and properties

            /// <summary>
            /// ID used in netcdf-C library.
            /// When variable is created from scrach, VarId == NcFile.NcIdNotUsed.
            /// </summary>
            public int VarId { get; set; }

            /// <summary>
            /// Value stored in variable.
            /// </summary>
            public abstract object Values { get; set; }

            /// <summary>
            /// name of variable.
            /// </summary>
            public string Name { get; set; }
            /// <summary>
            /// type of variable.
            /// </summary>
            public NcType Type { get; private set; }
            /// <summary>
            /// length of each dimension.
            /// </summary>
            /// <value></value>
            public int[] Length { get; private set; }

            /// <summary>
            /// total number of elements in this variable.
            /// </summary>
            /// <value></value>
            public int TotalLength { get; private set; }

            /// <summary>
            /// dimensions id.
            /// </summary>
            /// <value></value>
            public int[] DimensionIds { get; private set; }

            /// <summary>
            /// dimensions
            /// </summary>
            /// <value></value>
            public Dimension[] Dimensions { get; private set; }

            /// <summary>
            /// Rank of this variable.
            /// </summary>
            /// <value></value>
            public int Rank
            {
                // Rank follows DimensionIds, so it is 0 before SetDimensions runs and for a scalar
                // variable.
                get
                {
                    if (DimensionIds != null)
                    {
                        return DimensionIds.Length;
                    }
                    else
                    {
                        return 0;
                    }
                }
            }

            /// <summary>
            /// chunk sizes.
            /// </summary>
            /// <value></value>
            public nint[] ChunkSizes { get; private set; }

            /// <summary>
            /// Attributes of this variable.
            /// </summary>
            public List<GenericAttribute> Attributes { get; private set; }

            /// <summary>
            /// Index is the position in Attributes, which after LoadDefinition equals the file's
            /// attribute number.
            /// </summary>
            public GenericAttribute GetAttribute(int i)
            {
                return Attributes[i];
            }

            public GenericAttribute GetAttribute(string name)
            {
                // First exact, case-sensitive name match; returns null when none.
                int i = Attributes.FindIndex(att => att.Name == name);
                if (i >= 0)
                {
                    return Attributes[i];
                }
                else
                {
                    return null;
                }
            }

            #endregion

            #region public method

            public abstract void SetValue(int index, object value);
            public abstract object GetValue(int index);

            /// <summary>
            /// Sets the shape and derives every dependent array from it, so Length, TotalLength,
            /// DimensionIds, Dimensions and ChunkSizes always change together.
            /// </summary>
            public void SetDimensions(int[] dimensionIds, Dimension[] dimensions)
            {

                // Lengths must match, except that an id array of exactly NC_MAX_VAR_DIMS is
                // accepted. This is how LoadDefinition passes its fixed-size buffer, and only the
                // first dimensions.Length ids are used.
                if ((dimensionIds.Length != dimensions.Length) && (dimensionIds.Length != Api.NC_MAX_VAR_DIMS))
                {
                    throw new ArgumentException();
                }

                int n = dimensions.Length;
                DimensionIds = new int[n];

                // Copies the array but not the Dimension objects, so a later change to the
                // caller's array does not alter this shape.
                Dimensions = (Dimension[])dimensions.Clone();
                Length = new int[n];
                ChunkSizes = new nint[n];

                // Element count is the product of the dimension lengths. It starts at 1, so a
                // rank-0 variable holds one value; dims 4 × 3 × 5 give 60.
                TotalLength = 1;
                for (int i = 0; i < n; i++)
                {
                    Length[i] = Dimensions[i].Length;
                    TotalLength *= Dimensions[i].Length;
                    DimensionIds[i] = dimensionIds[i];
                    // Rank already equals n here because DimensionIds was just replaced. Leading
                    // dimensions get chunk size 1 and the last two keep their full length; for
                    // (time=10, lat=180, lon=360) the chunks are {1, 180, 360}.
                    ChunkSizes[i] = (i < (Rank - 2)) ? 1 : Dimensions[i].Length;
                }
            }

            /// <summary>
            /// Chooses the managed element type for each netCDF type; NC_STRING and any unlisted
            /// type throw NotImplementedException.
            /// </summary>
            public static GenericVariable Create(NcType ncType)
            {
                GenericVariable v;

                switch (ncType)
                {
                    case NcType.NC_BYTE:
                        v = new Variable<sbyte>();
                        break;
                    case NcType.NC_CHAR:
                        v = new Variable<sbyte>();
                        break;
                    case NcType.NC_SHORT:
                        v = new Variable<short>();
                        break;
                    case NcType.NC_INT:
                        v = new Variable<int>();
                        break;
                    case NcType.NC_FLOAT:
                        v = new Variable<float>();
                        break;
                    case NcType.NC_DOUBLE:
                        v = new Variable<double>();
                        break;
                    case NcType.NC_UBYTE:
                        v = new Variable<byte>();
                        break;
                    case NcType.NC_USHORT:
                        v = new Variable<ushort>();
                        break;
                    case NcType.NC_UINT:
                        v = new Variable<uint>();
                        break;
                    case NcType.NC_INT64:
                        v = new Variable<long>();
                        break;
                    case NcType.NC_UINT64:
                        v = new Variable<ulong>();
                        break;
                    default:
                        throw new NotImplementedException();
                }

                // A freshly created variable has no file id yet; SaveDefinition or LoadDefinition
                // sets it.
                v.VarId = NcIdNotUsed;
                v.Type = ncType;
                v.Attributes = new List<GenericAttribute>();

                return v;
            }

            /// <summary>
            /// Records the attribute in memory; it is written by SaveDefinition, or directly by
            /// NcFile.AddAttributeToFile.
            /// </summary>
            public GenericAttribute AddAttribute(string name, NcType type, object data)
            {
                GenericAttribute att = GenericAttribute.Create(name, type, data);
                this.Attributes.Add(att);
                return att;
            }

            public void RemoveAttribute(string name)
            {
                // Removes the first match only; an unknown name is ignored.
                var i = Attributes.FindIndex((attr) => attr.Name == name);
                if (i != -1)
                {
                    Attributes.RemoveAt(i);
                }
            }
            public void Dispose()
            {
                Dispose(true);
                GC.SuppressFinalize(this);
            }
            /// <summary>
            /// Frees the shared unmanaged buffer once; the zero check also covers a variable that
            /// never loaded or saved data.
            /// </summary>
            private void Dispose(bool disposing)
            {
                if (!m_Disposed)
                {
                    if (m_VariableBuffer != nint.Zero)
                    {
                        Marshal.FreeHGlobal(m_VariableBuffer);
                        m_VariableBuffer = nint.Zero;
                    }
                }
                m_Disposed = true;
            }

            ~GenericVariable()
            {
                Dispose(false);
            }

            #endregion

            #region internal methods

            /// <summary>
            /// Defines the variable in the file in define mode, sets VarId, and writes the
            /// variable's attributes.
            /// </summary>
            public abstract void SaveDefinition(int ncId, out int varId, bool isNetcdf4, int compressionLevel);

            public static GenericVariable LoadDefinition(int ncId, int varId, List<Dimension> allDimensions)
            {
                // Buffer sized NC_MAX_NAME, the library's limit for names.
                var VarName = new System.Text.StringBuilder(Api.NC_MAX_NAME);
                // The rank is not known before the call, so the id buffer is sized for the maximum
                // number of dimensions and nc_inq_var fills only the first rank entries.
                int[] DimIds = new int[Api.NC_MAX_VAR_DIMS];

                CheckError(Api.nc_inq_var(ncId, varId, VarName, out NcType xtype, out int rank, DimIds, out int attnum));

                var v = GenericVariable.Create(xtype);
                v.VarId = varId;
                v.Name = VarName.ToString();

                var dims = new Dimension[rank];
                for (int i = 0; i < rank; i++)
                {
                    // The file's dimension ids are used as positions in allDimensions, which
                    // LoadDefinitions builds in id order.
                    dims[i] = allDimensions[DimIds[i]];
                }
                v.SetDimensions(DimIds, dims);

                // Attributes are read by number 0..attnum-1 with this variable's file id.
                v.Attributes = new List<GenericAttribute>();
                for (int i = 0; i < attnum; i++)
                {
                    v.Attributes.Add(GenericAttribute.Load(ncId, v.VarId, i));
                }

                return v;

            }


            public abstract void SaveData(int ncId);
            public abstract void SaveDataWithStride(int ncId, int[] start, int[] count, int[] stride);
            public abstract void SaveDataWithCount(int ncId, int[] index, int[] count);
            public abstract void SaveDataAtIndex(int ncId, int[] index);


            public abstract void LoadData(int ncId);
            public abstract void LoadDataAsSubArray(int ncId, int[] start, int[] count);
            public abstract void LoadDataWithStride(int ncId, int[] start, int[] count, int[] stride);
            public abstract void LoadDataAtIndex(int ncId, int[] index);

            /// <summary>
            /// 指定した変数の全要素を格納する．
            /// </summary>
            public IntPtr LoadVar(int ncId)
            {
                // Requires an open file and a VarId obtained from the file; otherwise
                // ArgumentException.
                if (ncId == NcIdNotUsed || VarId == NcIdNotUsed)
                {
                    throw new System.ArgumentException("Functions called in incorrect sequence.");
                }
                // The int[] overload sizes the buffer for the product of the dimension lengths.
                AllocVariableBuffer(Length);
                CheckError(Api.nc_get_var(ncId, VarId, m_VariableBuffer));

                // The returned pointer is this variable's shared buffer; the next load or save can
                // overwrite it, and a larger allocation or Dispose invalidates it.
                return m_VariableBuffer;
            }
            /// <summary>
            /// 指定した変数の一部を格納する．
            /// </summary>
            /// <param name="ncFile"></param>
            /// <param name="varId"></param>
            public IntPtr LoadVarA(int ncId, int[] start, int[] count)
            {
                //ファイルを開いていない，及び未定義の変数を指定した場合
                if (ncId == NcIdNotUsed || VarId == NcIdNotUsed)
                {
                    throw new System.ArgumentException("Functions called in incorrect sequence.");
                }

                // Checks here only that start and count match the rank and are non-negative and
                // positive; upper bounds against the dimension lengths are left to the library.
                if (start.Count() != Dimensions.Count())
                {
                    throw new System.ArgumentException("start.Count() != m_Dimensions.Count()");
                }
                foreach (int s in start)
                {
                    if (s < 0)
                    {
                        throw new System.ArgumentException("start[i] < 0");
                    }
                }
                if (count.Count() != Dimensions.Count())
                {
                    throw new System.ArgumentException("count.Count() != m_Dimensions.Count()");
                }
                foreach (int c in count)
                {
                    if (c <= 0)
                    {
                        throw new System.ArgumentException("count[i] <= 0");
                    }
                }

                var st = Util.SizeTArray(start);
                var ct = Util.SizeTArray(count);
                // Sized to the product of count; count {2, 3} needs six elements.
                AllocVariableBuffer(count);

                // nc_get_vara reads the hyperslab into the shared buffer; out-of-range start or
                // count surfaces through CheckError.
                CheckError(Api.nc_get_vara(ncId, VarId, st, ct, m_VariableBuffer));

                return m_VariableBuffer;
            }
            /// <summary>
            /// 指定した変数の一部を格納する．
            /// </summary>
            /// <param name="ncId"></param>
            /// <param name="varId"></param>
            public IntPtr LoadVarS(int ncId, int[] start, int[] count, int[] stride)
            {
                //ファイルを開いていない，及び未定義の変数を指定した場合
                if (ncId == NcIdNotUsed || VarId == NcIdNotUsed)
                {
                    throw new System.ArgumentException("Functions called in incorrect sequence.");
                }

                if (start.Count() != Dimensions.Count())
                {
                    throw new System.ArgumentException("start.Count() != m_Dimensions.Count()");
                }
                foreach (int s in start)
                {
                    if (s < 0)
                    {
                        throw new System.ArgumentException("start[i] < 0");
                    }
                }
                if (count.Count() != Dimensions.Count())
                {
                    throw new System.ArgumentException("count.Count() != m_Dimensions.Count()");
                }
                foreach (int c in count)
                {
                    if (c <= 0)
                    {
                        throw new System.ArgumentException("count[i] <= 0");
                    }
                }

                // Strides must match the rank and be positive; with stride 2 every second element
                // along that dimension is read.
                if (stride.Count() != Dimensions.Count())
                {
                    throw new System.ArgumentException("stride.Count() != m_Dimensions.Count()");
                }
                foreach (int s in stride)
                {
                    if (s <= 0)
                    {
                        throw new System.ArgumentException("stride[i] <= 0");
                    }
                }

                var st = Util.SizeTArray(start);
                var ct = Util.SizeTArray(count);
                var sd = Util.SizeTArray(stride);
                // The buffer holds count elements, not the span they cover; start 0, count 3 and
                // stride 2 read indices 0, 2 and 4 into three slots.
                AllocVariableBuffer(count);

                CheckError(Api.nc_get_vars(ncId, VarId, st, ct, sd, m_VariableBuffer));

                return m_VariableBuffer;
            }
            public IntPtr LoadVar1(int ncId, int[] index)
            {
                if (ncId == NcIdNotUsed || VarId == NcIdNotUsed)
                {
                    throw new System.ArgumentException("Functions called in incorrect sequence.");
                }

                // One index per dimension, each non-negative; the library checks the upper bounds.
                if (index.Count() != Dimensions.Count())
                {
                    throw new System.ArgumentException("index.Count() != m_Dimensions.Count()");
                }
                foreach (int s in index)
                {
                    if (s < 0)
                    {
                        throw new System.ArgumentException("index[i] < 0");
                    }
                }

                var idx = Util.SizeTArray(index);
                // Room for exactly one element of the variable's type.
                AllocVariableBuffer(1);

                CheckError(Api.nc_get_var1(ncId, VarId, idx, m_VariableBuffer));

                return m_VariableBuffer;
            }
            /// <summary>
            /// Grow-only allocation: a new block is taken only when the byte size exceeds the
            /// current one, so a smaller request reuses the buffer. Six floats, for example, need
            /// 24 bytes.
            /// </summary>
            protected void AllocVariableBuffer(int length)
            {
                int size = length * Api.Sizeof(Type);

                if (m_VariableBufferSize < size)
                {
                    // The old block is freed before the new one is allocated; its contents are not
                    // carried over and pointers returned earlier become invalid.
                    if (m_VariableBuffer != nint.Zero)
                    {
                        Marshal.FreeHGlobal(m_VariableBuffer);
                    }
                    m_VariableBuffer = Marshal.AllocHGlobal(size);
                    m_VariableBufferSize = size;
                }
            }
            protected void AllocVariableBuffer(int[] count)
            {
                // The element count comes from Util.TotalCount applied to count.
                int totalCount = Util.TotalCount(count);

                AllocVariableBuffer(totalCount);

            }

            public string Dump()
            {
                // Produces a line like "<type> temp(time, lat);". A rank-0 variable has no
                // parentheses.
                StringBuilder sb = new StringBuilder(Api.TypeNameof(Type));
                sb.Append(" ").Append(Name);

                if (Rank > 0)
                {
                    sb.Append("(");

                    bool b = false;
                    foreach (Dimension d in Dimensions)
                    {
                        if (b)
                        {
                            sb.Append(", ");
                        }
                        sb.Append(d.Name);
                        b = true;
                    }
                    sb.Append(")");
                }
                sb.Append(";\n");

                foreach (GenericAttribute attr in Attributes)
                {
                    // Each attribute line is prefixed by the variable name, giving "    temp:units
                    // = …".
                    sb.Append("    ").Append(Name).Append(attr.Dump());
                }

                return sb.ToString();
            }
            #endregion

            #region protected field and properties
            /// <summary>
            /// Unmanaged scratch buffer shared by every load and save of this variable; it is grown
            /// by AllocVariableBuffer and freed by Dispose.
            /// </summary>
            protected IntPtr m_VariableBuffer = IntPtr.Zero;
            #endregion

            #region private field and properties
            /// <summary>
            /// Byte size of the current buffer; 0 while none is allocated.
            /// </summary>
            private int m_VariableBufferSize;
            private bool m_Disposed;
            #endregion
        }

        protected class Variable<T> : GenericVariable
        {
            #region public override methods

            /// <summary>
            /// Stores the array reference without copying; a later load replaces it with a new
            /// array.
            /// </summary>
            public override object Values { get { return m_Data; } set { m_Data = (T[])value; } }

            public override void SetValue(int index, object value)
            {
                // Unboxing cast: value must be a boxed T, and index must lie inside the current
                // array.
                m_Data[index] = (T)value;
            }

            public override object GetValue(int index)
            {
                return m_Data[index];
            }

            #endregion

            #region public override methods -- load functions ---
            /// <summary>
            /// Reads the whole variable: TotalLength elements go into a fresh array, so any
            /// previous Values array is released, not overwritten.
            /// </summary>
            public override void LoadData(int ncId)
            {
                IntPtr p = LoadVar(ncId);
                int len = TotalLength;
                m_Data = new T[len];

                CopyToManaged(p, len);
            }

            public override void LoadDataAsSubArray(int ncId, int[] start, int[] count)
            {
                IntPtr p = LoadVarA(ncId, start, count);
                // Element count of the slab, the product of count.
                int len = Util.TotalCount(count);

                m_Data = new T[len];
                CopyToManaged(p, len);
            }

            public override void LoadDataWithStride(int ncId, int[] start, int[] count, int[] stride)
            {
                IntPtr p = LoadVarS(ncId, start, count, stride);
                int len = Util.TotalCount(count);

                m_Data = new T[len];
                CopyToManaged(p, len);
            }

            public override void LoadDataAtIndex(int ncId, int[] index)
            {
                // Checks the index length against Rank before any library call; LoadVar1 then
                // checks it again against Dimensions along with the signs.
                if (index.Length != Rank)
                {
                    throw new ArgumentOutOfRangeException($"netcdf {Name}: rank of index must be same as rank of dimension");
                }

                IntPtr p = LoadVar1(ncId, index);
                int len = 1;

                m_Data = new T[len];
                CopyToManaged(p, len);
            }

            /// <summary>
            /// Picks the Marshal.Copy overload by netCDF type. Unsigned arrays are handed over as
            /// their signed counterparts of the same size (uint[] as int[], for example), which the
            /// runtime allows through object, so the bits copy unchanged.
            /// </summary>
            private void CopyToManaged(IntPtr p, int len)
            {
                switch (Type)
                {
                    case NcType.NC_BYTE: Marshal.Copy(p, (object)m_Data as byte[], 0, len); break;
                    case NcType.NC_CHAR: Marshal.Copy(p, (object)m_Data as byte[], 0, len); break;
                    case NcType.NC_UBYTE: Marshal.Copy(p, (object)m_Data as byte[], 0, len); break;
                    case NcType.NC_SHORT: Marshal.Copy(p, (object)m_Data as short[], 0, len); break;
                    case NcType.NC_USHORT: Marshal.Copy(p, (object)m_Data as short[], 0, len); break;
                    case NcType.NC_INT: Marshal.Copy(p, (object)m_Data as int[], 0, len); break;
                    case NcType.NC_UINT: Marshal.Copy(p, (object)m_Data as int[], 0, len); break;
                    case NcType.NC_FLOAT: Marshal.Copy(p, (object)m_Data as float[], 0, len); break;
                    case NcType.NC_DOUBLE: Marshal.Copy(p, (object)m_Data as double[], 0, len); break;
                    case NcType.NC_INT64: Marshal.Copy(p, (object)m_Data as long[], 0, len); break;
                    case NcType.NC_UINT64: Marshal.Copy(p, (object)m_Data as long[], 0, len); break;
                    default: throw new NotImplementedException();
                }
            }
            #endregion

            #region public override methods --- save functions ---

            public override void SaveDefinition(int ncId, out int varId, bool isNetcdf4, int compressionLevel)
            {
                // Defines the variable with the stored dimension ids and keeps the file's id in
                // VarId, which all later data calls use.
                CheckError(Api.nc_def_var(ncId, Name, Type, Rank, DimensionIds, out varId));
                VarId = varId;

                if (isNetcdf4)
                {
                    // Chunking and deflate are applied only to netCDF-4 variables of rank 2 or
                    // more; scalars and 1-D variables keep the library's default storage.
                    if (Rank > 1)
                    {
                        // NC_CHUNKED requests chunked storage with the ChunkSizes computed in
                        // SetDimensions.
                        CheckError(Api.nc_def_var_chunking(ncId, varId, Api.NC_CHUNKED, ChunkSizes));
                        //create deflate id=1, enabled if level > 0
                        if (compressionLevel > 0)
                        {
                            // Enables the shuffle filter and deflate at the given level; a level
                            // of 0 or less leaves the variable uncompressed.
                            CheckError(Api.nc_def_var_deflate(ncId, varId, Api.NC_SHUFFLE, 1, compressionLevel));
                        }
                    }
                }

                // save attributes of this variable
                foreach (GenericAttribute a in Attributes)
                {
                    // Attributes are written after nc_def_var because they need the new VarId; the
                    // file is still in define mode here.
                    a.Save(ncId, VarId);
                }
            }

            /// <summary>
            /// Writes the whole variable: the buffer is sized from the dimension lengths and filled
            /// from the first TotalLength values, so m_Data needs at least that many or the copy
            /// throws.
            /// </summary>
            public override void SaveData(int ncId)
            {
                var len = TotalLength;

                // malloc 
                AllocVariableBuffer(Length);
                CopyFromManaged(len);

                CheckError(Api.nc_put_var(ncId, VarId, m_VariableBuffer));
            }

            /// <summary>
            /// Copies the first product-of-count values from m_Data and writes them with
            /// nc_put_vars at the given start and stride.
            /// </summary>
            public override void SaveDataWithStride(int ncId, int[] start, int[] count, int[] stride)
            {
                var len = Util.TotalCount(count);

                // malloc 
                AllocVariableBuffer(len);
                CopyFromManaged(len);

                var st = Util.SizeTArray(start);
                var cnt = Util.SizeTArray(count);
                var std = Util.SizeTArray(stride);

                CheckError(Api.nc_put_vars(ncId, VarId, st, cnt, std, m_VariableBuffer));
            }
            /// <summary>
            /// Same as the stride version without a stride: the first product-of-count values go to
            /// the hyperslab starting at start.
            /// </summary>
            public override void SaveDataWithCount(int ncId, int[] start, int[] count)
            {
                var len = Util.TotalCount(count);

                // malloc 
                AllocVariableBuffer(len);
                CopyFromManaged(len);

                var st = Util.SizeTArray(start);
                var cnt = Util.SizeTArray(count);

                CheckError(Api.nc_put_vara(ncId, VarId, st, cnt, m_VariableBuffer));
            }
            /// <summary>
            /// Writes m_Data[0] to the single position given by index.
            /// </summary>
            public override void SaveDataAtIndex(int ncId, int[] index)
            {
                const int len = 1;

                // malloc 
                AllocVariableBuffer(len);

                CopyFromManaged(len);

                var idx = Util.SizeTArray(index);

                CheckError(Api.nc_put_var1(ncId, VarId, idx, m_VariableBuffer));
            }

            /// <summary>
            /// Mirror of CopyToManaged: copies the first len values into the shared buffer, with
            /// unsigned arrays handled as same-size signed ones.
            /// </summary>
            private void CopyFromManaged(int len)
            {
                switch (Type)
                {
                    case NcType.NC_BYTE: Marshal.Copy((object)m_Data as byte[], 0, m_VariableBuffer, len); break;
                    case NcType.NC_CHAR: Marshal.Copy((object)m_Data as byte[], 0, m_VariableBuffer, len); break;
                    case NcType.NC_SHORT: Marshal.Copy((object)m_Data as short[], 0, m_VariableBuffer, len); break;
                    case NcType.NC_INT: Marshal.Copy((object)m_Data as int[], 0, m_VariableBuffer, len); break;
                    case NcType.NC_FLOAT: Marshal.Copy((object)m_Data as float[], 0, m_VariableBuffer, len); break;
                    case NcType.NC_DOUBLE: Marshal.Copy((object)m_Data as double[], 0, m_VariableBuffer, len); break;
                    case NcType.NC_UBYTE: Marshal.Copy((object)m_Data as byte[], 0, m_VariableBuffer, len); break;
                    case NcType.NC_USHORT: Marshal.Copy((object)m_Data as short[], 0, m_VariableBuffer, len); break;
                    case NcType.NC_UINT: Marshal.Copy((object)m_Data as int[], 0, m_VariableBuffer, len); break;
                    case NcType.NC_INT64: Marshal.Copy((object)m_Data as long[], 0, m_VariableBuffer, len); break;
                    case NcType.NC_UINT64: Marshal.Copy((object)m_Data as long[], 0, m_VariableBuffer, len); break;
                    default: throw new NotImplementedException();
                }
            }
            #endregion
            #region private field and properties
            /// <summary>
            /// Null until Values is set or a load runs; Save methods then fail with an exception
            /// from the copy step.
            /// </summary>
            private T[] m_Data;
            #endregion
        }

        #region options

        /// <summary>
        /// Creation settings fixed at construction; the private setters keep them unchanged after
        /// that.
        /// </summary>
        public struct Options
        {
            public bool IsNetCDF4 { get; private set; }
            public bool ForceOverwrite { get; private set; }
            public int CompressionLevel { get; private set; }


            /// <summary>
            /// compressionLevel is used only when isNetCDF4 is true and the variable's rank is
            /// above 1.
            /// </summary>
            public Options(bool isNetCDF4, bool forceOverwrite, int compressionLevel)
            {
                this.IsNetCDF4 = isNetCDF4;
                this.ForceOverwrite = forceOverwrite;
                this.CompressionLevel = compressionLevel;
            }
        }
        #endregion

        #endregion

    }

}
