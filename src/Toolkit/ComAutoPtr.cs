using System;
using System.Runtime.InteropServices;

namespace Ellemex.Framework.Toolkit
{
  /// <summary>
  /// Owns a COM object and releases it when disposed.
  /// </summary>
  /// <typeparam name="T">the interface of the object</typeparam>
  public sealed class ComAutoPtr<T> : IDisposable where T : class
  {
    private T pointer;

    public ComAutoPtr(T pointer)
    {
      this.pointer = pointer;
    }

    /// <summary>
    /// The owned object; null once disposed.
    /// </summary>
    public T Pointer
    {
      get { return pointer; }
    }

    /// <summary>
    /// Releases the object where it is a COM object, and forgets it.
    /// </summary>
    public void Dispose()
    {
      if (null != pointer && Marshal.IsComObject(pointer))
      {
        Marshal.ReleaseComObject(pointer);
      }

      pointer = null;
    }
  }
}
