/*
 * Keeps a fixed table of named one-argument math operations and finds one by name, ignoring case.
 * GetFunction walks the static Functions array in order and returns the first entry whose Name
 * matches, or null if none does. Callers then run that entry's Compute delegate on a double. Each
 * description holds an {x} placeholder.
 */
using System;

namespace alvinor.Input
{
  class Function
  {
    public readonly string Name; // shortened name of the method
    public readonly string Description; // what it actually does
    public readonly ComputeDelegate Compute; // the method called when needed

    public static Function GetFunction(string shortName)
    {
      // A null or unknown shortName matches nothing, so the loop ends without returning.
      foreach (Function funct in Functions)
        if (string.Equals(funct.Name, shortName, StringComparison.OrdinalIgnoreCase))
          return funct;
      // Callers must check for null before calling Compute.
      return null;
    }

    public Function(string name, string description, ComputeDelegate compute)
    {
      Name = name;
      Description = description;
      Compute = compute;
    }

    /// <summary>
    /// Every table entry maps one double to one double.
    /// </summary>
    public delegate double ComputeDelegate(double val);
    /// <summary>
    /// GetFunction reads this array on each lookup, so a new entry here becomes findable by name;
    /// for example, todeg on Math.PI gives Math.PI * 180 / Math.PI = 180.
    /// </summary>
    public static Function[] Functions = new Function[]
    {
      new Function("abs", "absolute value of {x}", new ComputeDelegate((d) => { return Math.Abs(d); })),
      new Function("sqrt", "square root of {x}", new ComputeDelegate((d) => { return Math.Sqrt(d); })),
      new Function("ln", "natural log of {x}", new ComputeDelegate((d) => {  return Math.Log(d, Math.E); })),
      new Function("log", "base-10 log of {x}", new ComputeDelegate((d) => { return Math.Log10(d); })),
      new Function("sin", "sine of {x}", new ComputeDelegate((d) => { return Math.Sin(d); })),
      new Function("cos", "cosine of {x}", new ComputeDelegate((d) => { return Math.Cos(d); })),
      new Function("tan", "tangent of {x}", new ComputeDelegate((d) => { return Math.Tan(d); })),
      new Function("asin", "inverse sine of {x}", new ComputeDelegate((d) => { return Math.Asin(d); })),
      new Function("acos", "inverse cosine of {x}", new ComputeDelegate((d) => { return Math.Acos(d); })),
      new Function("atan", "inverse tangent of {x}", new ComputeDelegate((d) => { return Math.Atan(d); })),
      new Function("sinh", "hyperbolic sine of {x}", new ComputeDelegate((d) => { return Math.Sinh(d); })),
      new Function("cosh", "hyperbolic cosine of {x}", new ComputeDelegate((d) => { return Math.Cosh(d); })),
      new Function("tanh", "hyperbolic tangent of {x}", new ComputeDelegate((d) => { return Math.Tanh(d); })),
      new Function("todeg", "{x} -> degrees", new ComputeDelegate((d) => { return d * 180.0 / Math.PI; })),
      new Function("torad", "{x} -> radians", new ComputeDelegate((d) => { return d * Math.PI / 180.0; })),
    };
  }
}
