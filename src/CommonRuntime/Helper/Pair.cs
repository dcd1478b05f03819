/*
 * Mutable generic pair whose two fields are each exposed under three aliases, Name/One/First and
 * Value/Two/Second, all reading and writing the same storage.
 */
using System;
using System.Diagnostics;
using System.Runtime.InteropServices;

namespace VelneLio.CommonRuntime.Helper
{
   [Serializable]
   [ComVisible(false)]
   [DebuggerDisplay("Name = {name}, Value = {value}")]
   public class Pair<K, V>
   {
      private K name;
      private V value;
      public Pair()
      {
      }

      /// <summary>
      /// Leaves Value at default(V).
      /// </summary>
      public Pair(K name)
      {
         Name = name;
      }

      public Pair(K name, V val)
      {
         Name = name;
         Value = val;
      }

      /// <summary>
      /// Shows only the name; returns null rather than an empty string when Name is null.
      /// </summary>
      public override string ToString()
      {
         if (Name == null)
            return null;

         return Name.ToString();
      }

      public K One
      {
         get { return Name; }
         set { Name = value; }
      }

      public V Two
      {
         get { return Value; }
         set { Value = value; }
      }

      public K Name
      {
         get { return name; }
         set { name = value; }
      }

      public V Value
      {
         get { return value; }
         set { this.value = value; }
      }

      public K First
      {
         get { return name; }
         set { name = value; }
      }

      public V Second
      {
         get { return value; }
         set { this.value = value; }
      }
   }
}
