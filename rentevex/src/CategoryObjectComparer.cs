/*
 * Orders CategoryObject instances for non-generic IComparer sorting by a priority list of sort
 * keys in sorts. Compare first puts objects that have child categoryObjects ahead of those
 * without. It then walks the keys, comparing numerically when both values parse as integers and as
 * uppercased strings otherwise, and stops at the first key that decides the order. A "-1" entry
 * reverses the following key, and a nonzero sortindex on either object overrides the key result at
 * the end.
 */
using System;
using System.Collections;

namespace rentevex
{
    public class CategoryObjectComparer : IComparer
    {
        /// <summary>
        /// Key names in priority order; it must be assigned before Compare or GetSortString runs.
        /// "display" and "parameter" read fields, "-1" reverses the next key, and any other name is
        /// looked up with GetStringSetting.
        /// </summary>
        public String[] sorts;

        /// <summary>
        /// Uppercases the value so that string comparisons in Compare ignore letter case.
        /// </summary>
        public String GetSortSetting(CategoryObject co, String sort)
        {
            String s = "";
            if (sort == "display")
            {
                s = co.display;
            }
            else if (sort == "parameter")
            {
                s = co.parameter;
            }
            else
            {
                s = co.GetStringSetting(sort);
            }
            return s.ToUpper();
        }

        /// <summary>
        /// Joins the uppercased values of every key with no separator, so "AB"+"C" and "A"+"BC"
        /// both give "ABC".
        /// </summary>
        public String GetSortString(CategoryObject co)
        {
            String sortstr = "";
            for (int i = 0; i < sorts.Length; i++)
            {
                String cursort = sorts[i];
                sortstr += GetSortSetting(co, cursort);
            }
            return sortstr;
        }

        /// <summary>
        /// An empty value counts as the object not having that key.
        /// </summary>
        public bool HasSortSetting(CategoryObject co, String setting)
        {
            bool hassetting = false;

            if (GetSortSetting(co, setting) != "")
                hassetting = true;

            return hassetting;

        }

        public int Compare(Object x, Object y)
        {
            if ((x is CategoryObject) && (y is CategoryObject))
            {
                CategoryObject xco = (CategoryObject)x;
                CategoryObject yco = (CategoryObject)y;

                // Children decide first: an object with child categories sorts before a childless
                // one whatever the keys say.
                if (xco.categoryObjects.Count > 0 && yco.categoryObjects.Count == 0)
                {
                    return -1;
                }
                else
                    if (xco.categoryObjects.Count == 0 && yco.categoryObjects.Count > 0)
                    {
                        return 1;
                    }
                    else
                    {
                        int returnCompare = 0;
                        for (int i = 0; i < sorts.Length; i++)
                        {
                            bool no_other_sorting = false;
                            String cursort = sorts[i];
                            // A "-1" entry only sets the reversal flag for the key after it, but
                            // it is still looked up as a setting name like any other key.
                            int pastindex = i - 1;
                            if (pastindex >= 0 && pastindex < sorts.Length)
                            {
                                if (sorts[pastindex] == "-1")
                                    no_other_sorting = true;
                            }

                            bool stop_sorting = false;

                            bool xhassetting = HasSortSetting(xco, cursort);
                            bool yhassetting = HasSortSetting(yco, cursort);
                            bool no_content_compare = false;

                            if (xhassetting && yhassetting)
                            {
                                String xs = GetSortSetting(xco, cursort);
                                String ys = GetSortSetting(yco, cursort);
                                int xtry = 0;
                                bool xsuccess = Int32.TryParse(xs, out xtry);
                                int ytry = 0;
                                bool ysuccess = Int32.TryParse(ys, out ytry);

                                // Integers compare by value, so "9" sorts before "10", where a
                                // string comparison would put "10" first.
                                if (xsuccess && ysuccess)
                                    returnCompare = xtry.CompareTo(ytry);
                                else
                                    if (xsuccess)
                                    {
                                        if (ys == "")
                                            returnCompare = -1;
                                        else
                                            returnCompare = -1;
                                    }
                                    else
                                        if (ysuccess)
                                        {
                                            if (xs == "")
                                                returnCompare = 1;
                                            else
                                                returnCompare = 1;
                                        }
                                        else
                                            returnCompare = xs.CompareTo(ys);

                                // Equal values leave stop_sorting true, so the loop moves on to
                                // the next key to break the tie.
                                if (returnCompare == 0)
                                    stop_sorting = true;
                            }
                            else
                                if (xhassetting)
                                {
                                    no_content_compare = true;
                                    returnCompare = -1;
                                }
                                else
                                    if (yhassetting)
                                    {
                                        no_content_compare = true;
                                        returnCompare = 1;
                                    }
                                    else
                                        stop_sorting = true;

                            // Only results of exactly -1 or 1 are swapped.
                            if (no_other_sorting && !no_content_compare)
                            {
                                if (returnCompare == -1)
                                    returnCompare = 1;
                                else if (returnCompare == 1)
                                    returnCompare = -1;
                            }

                            // The name reads backwards: stop_sorting stays false once a key has
                            // decided the order, and that is when the loop breaks.
                            if (!stop_sorting)
                            {
                                break;
                            }
                        }
                        // sortindex overrides the key result: nonzero against zero gives 1, so x
                        // sorts after y when x.sortindex is 3 and y.sortindex is 0. When both are
                        // nonzero they compare numerically, and when both are zero the key result
                        // stands.
                        if (xco.sortindex != 0 && yco.sortindex == 0)
                            returnCompare = 1;
                        else
                            if (xco.sortindex == 0 && yco.sortindex != 0)
                                returnCompare = -1;
                            else
                                if (xco.sortindex != 0 && yco.sortindex != 0)
                                {
                                    int xi = xco.sortindex;
                                    int yi = yco.sortindex;
                                    returnCompare = xi.CompareTo(yi);
                                }
                        return returnCompare;
                    }
            }
            else
            {
                // Also reached when either argument is null, because the is checks fail.
                throw new ArgumentException("Object is not of type MyClass");
            }
        }
    }
}
