/*
 * Builds a NetCDF-4 file at the path given as the first argument, or at example.nc, holding a
 * 2-by-3 float variable t with a title and units. It then reopens the file, prints its dump and
 * prints t's six values.
 */
using System;
using NetcdfCs;

// Writes a small NetCDF-4 file, reads it back and prints what it holds.
string path = args.Length > 0 ? args[0] : "example.nc";

using (var file = new NcFile())
{
    file.Create(path);
    file.AddDimension("y", 2);
    file.AddDimension("x", 3);
    file.AddAttribute("title", NcType.NC_CHAR, "NetcdfCs example");
    var t = file.AddVariable("t", NcType.NC_FLOAT, new[] { 0, 1 });
    t.AddAttribute("units", NcType.NC_CHAR, "K");
    file.AddVariableData(t, new float[] { 280.5f, 281f, 282.25f, 283f, 284.5f, 285f });
    file.SaveDefinitions();
    file.SaveVariableData();
}

using (var file = new NcFile())
{
    file.Open(path);
    file.LoadDefinitions();
    Console.Write(file.Dump());
    var t = file.GetVariable("t");
    t.LoadData(file.NcId);
    Console.WriteLine("t = " + string.Join(", ", (float[])t.Values));
}
