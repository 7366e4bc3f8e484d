using System;

namespace Cyreza.EllaNor.NativeTypeExtensions.GenericArray {

   /// <summary>
   /// Kind of like the string "Substring" for an Array.
   /// </summary>
   public static class Extensions
   {
      /// <summary>
      /// Copies element by element, so boxing makes it slow on large arrays, and types must match
      /// per element. A null source throws NullReferenceException.
      /// </summary>
      public static void CopySubsetTo (this Array source, Array target, int sourceIndex, int targetIndex, int length) {
         if (target == null) {
            throw new ArgumentNullException ("target");
         }
         // A start index equal to the length throws even when length is 0, so empty arrays cannot
         // be used.
         if (sourceIndex < 0 || sourceIndex >= source.Length) {
            throw new ArgumentOutOfRangeException ("sourceIndex");
         }
         if (targetIndex < 0 || targetIndex >= target.Length) {
            throw new ArgumentOutOfRangeException ("targetIndex");
         }
         if ((length + targetIndex) > target.Length ||
            (length + sourceIndex) > source.Length) {
            throw new ArgumentOutOfRangeException ("length");
         }
         // OK, we need to copy a subset of size length from source, starting at sourceIndex to target starting at
         // targetIndex...
         for (int i = 0; i < length; i++) {
            target.SetValue (source.GetValue (sourceIndex + i), targetIndex + i);
         }
      }

      /// <summary>
      /// This will compare the contents of "this" array to a subset of "array" and return true
      /// if they match.  The "length" parameter is the last element of the sequence you want compared:
      /// for example, if you wanted to compare "this" with the first 14 bytes of "array", then you would
      /// set startIndex to 0, and length to 14.
      /// </summary>
      /// <param name="thisArray"></param>
      /// <param name="array"></param>
      /// <param name="startIndex"></param>
      /// <param name="length"></param>
      /// <returns></returns>
      public static bool EqualsToSubset(this Array thisArray, Array array, int startIndex, int length) {
         if (array == null) {
            throw new ArgumentNullException("array");
         }

         if (startIndex < 0) {
            throw new ArgumentOutOfRangeException("startIndex");
         }

         // thisArray must hold length - startIndex elements, compared with array[startIndex..length-1],
         // so array must hold length elements. Elements are matched with Equals, not reference
         // identity.
         if(thisArray.Length != (length - startIndex) || array.Length < length) {
            return false;
         }

         for(int i = 0; i < thisArray.Length; i++) {
            if(!(Equals(thisArray.GetValue(i), array.GetValue(i + startIndex)))) {
               return false;
            }
         }
         return true;
      }

   }
}
