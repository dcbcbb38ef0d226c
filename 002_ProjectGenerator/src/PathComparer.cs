/*
 * Compares paths ignoring case, treating / and \ alike and any run of separators as one, so
 * "a//B\c" equals "A\b/c". GetHashCode builds the same normalised uppercase string, keeping equal
 * paths in one hash bucket.
 */
using System;
using System.Collections.Generic;

namespace ProjectGenerator
{
    public class PathComparer : IEqualityComparer<String>
    {
        public static PathComparer IgnoreCase = new PathComparer();

        /// <summary>
        /// The two indexes advance independently because a separator run may differ in length
        /// between the strings. Paths are equal only if both are used up together, so "a/" and "a"
        /// differ. A null argument throws.
        /// </summary>
        public bool Equals(String x, String y)
        {
            int ix = 0;
            int iy = 0;
            while (ix < x.Length && iy < y.Length)
            {
                Char cx = x[ix];
                Char cy = y[iy];

                if (cx=='\\' || cx=='/')
                {
                    while (ix < x.Length && (x[ix]=='\\' || x[ix]=='/'))
                        ++ix;
                    cx = '\\';
                }
                else
                    ++ix;

                if (cy=='\\' || cy=='/')
                {
                    while (iy <y.Length && (y[iy]=='\\' || y[iy]=='/'))
                        ++iy;
                    cy = '\\';
                }
                else
                    ++iy;

                // ASCII letters are uppercased by subtracting 32; other characters go through
                // Char.ToUpper.
                if (cx <= 127 && cy <= 127)
                {
                    uint x_ = cx;
                    uint y_ = cy;

                    if (x_ >= 'a' && x_ <= 'z')
                        x_ -= 32;

                    if (y_ >= 'a' && y_ <= 'z')
                        y_ -= 32;

                    if (x_ != y_)
                        return false;
                }
                else
                if (Char.ToUpper(cx) != Char.ToUpper(cy))
                    return false;
            }
            if (iy >= y.Length && ix>=x.Length)
                return true;

            return false;
        }
        /// <summary>
        /// Each run of separators becomes one backslash and every character is uppercased, then the
        /// string's own hash is returned.
        /// </summary>
        public int GetHashCode(String obj)
        {
            String rr = "";
            int i = 0;
            while(i<obj.Length)
            {
                Char cx = obj[i];
                if (cx == '\\' || cx == '/')
                {
                    while (i < obj.Length && (obj[i] == '\\' || obj[i] == '/'))
                        ++i;
                    cx = '\\';
                }
                else
                    ++i;

                rr += Char.ToUpper(cx).ToString();
            }
            return rr.GetHashCode();
        }
    }
}
