/*
 * Wraps the SSSleuth virtual-folder search. Search opens a folder and runs a query, then a
 * GetResult method reads the hits by index and returns their paths as one space-separated string.
 * SSSleuth is called statically, so the current folder and query are not held in this object, and
 * Search must run before any GetResult call. Each reader also fills the caller's hitRateList with
 * file name to percent entries, keeping the first value seen per name. The second GetResult
 * reorders the first hits by an SSS32 subject-search score, while GetResultLiteral keeps only hits
 * whose filtered text contains the search string.
 */
using System;
using System.Collections.Generic;
using System.Text;
//
// SuffixSleuth classes
//
using SSFilter;
using SSVirtualFolder;
using SSSleuth = SSSleuthDotNet.SSSleuth;
using SSS32 = SSS32DotNet.SSS32;
//
using MultiBase;
using System.IO;


namespace MultiServer
{
    public class ServerSearch
    {
        private string mVirtualFolderPath;
        /// <summary>
        /// Item count reported by the last successful query. It stays zero until Search succeeds
        /// and sets the minimum size of the result buffers.
        /// </summary>
        private int mMaxItemNo;

        public ServerSearch(string inVirtualFolderPath)
        {
            this.mVirtualFolderPath = inVirtualFolderPath;
        }

        public bool Search(string inSearchString)
        {
            // A folder that cannot be opened raises an exception carrying the folder path.
            if (!SSSleuth.SetCurrentVirtualFolder(this.mVirtualFolderPath))
            {
                string error = "Failed to open virtual folder: " + this.mVirtualFolderPath;
                Exception configException = new Exception(error);
                throw configException;
            }

            int maxItemNo;
            int resultCode;
            if (!SSSleuth.QueryCurrentVirtualFolder(inSearchString, false, out maxItemNo, out resultCode))
            {
                // The folder is closed before throwing, so a failed query does not stay current.
                // After a successful query it stays open for the GetResult calls.
                SSSleuth.CloseCurrentVirtualFolder();
                string error = "Query failed: " + inSearchString;
                Exception configException = new Exception(error);
                throw configException;
            }
            this.mMaxItemNo = maxItemNo;
            return true;
        }


        public string GetResult(int inMatchesToDisplay, int inRate, System.Collections.SortedList hitRateList, bool toUpper)
        {
            string rescanDataString = "";
            // Reads only the first inMatchesToDisplay result slots, each into a buffer of
            // 260-character capacity filled by QueryGetResult.
            System.Text.StringBuilder[] routerDataStrings = new StringBuilder[inMatchesToDisplay];
            for (int i = 0; i < inMatchesToDisplay; i++)
            {
                routerDataStrings[i] = new StringBuilder();
                routerDataStrings[i].Capacity = 260;

                int itemId;
                float hitRating;
                bool deleted;
                if (SSSleuth.QueryGetResult(i, routerDataStrings[i], out itemId, out deleted, out hitRating))
                {
                    // A hit passes when it is not deleted and its percent is at least inRate, e.g.
                    // rating 0.75 with inRate 75 passes. The other GetResult requires strictly
                    // greater.
                    if (deleted == false && !(hitRating * 100 < inRate))
                    {
                        string routerDataString = System.IO.Path.GetFileName(routerDataStrings[i].ToString().Trim());
                        if (routerDataString != "")
                        {
                            if (toUpper)
                                routerDataString = routerDataString.ToUpper();
                            if (!hitRateList.ContainsKey(routerDataString))
                            {
                                // The percent is truncated, so 0.756 becomes "75". A name already
                                // present keeps its earlier value.
                                string hitRateText = ((int)(hitRating * 100)).ToString();
                                hitRateList.Add(routerDataString, hitRateText);
                            }

                            // The full trimmed path is returned, while hitRateList is keyed by the
                            // bare file name.
                            rescanDataString += " " + routerDataStrings[i].ToString().Trim();
                        }
                    }
                }
            }
            rescanDataString = rescanDataString.Trim();
            return rescanDataString;
        }
        public string GetResult(string searchString, string vFolder, int inMatchesToDisplay, int inRate, System.Collections.SortedList hitRateList, bool toUpper)
        {
            string rescanDataString = "";

            bool deleted;
            int itemId;
            float hitRating;
            int ix;

            // The array is large enough to scan all mMaxItemNo hits and also at least
            // inMatchesToDisplay, so the ranking loops below stay in bounds.
            int arraySze = (inMatchesToDisplay < mMaxItemNo) ? mMaxItemNo : inMatchesToDisplay;

            System.Text.StringBuilder[] routerDataStrings = new StringBuilder[arraySze];
            // Get all filesnames not deleted in folder. First 
            for (ix = 0; ix < arraySze; ix++)
            {
                routerDataStrings[ix] = new StringBuilder();
                routerDataStrings[ix].Capacity = 260;
                
                if (SSSleuth.QueryGetResult(ix, routerDataStrings[ix], out itemId, out deleted, out hitRating))
                {
                    // Rate and deletion filter only hitRateList here. The returned string still
                    // takes the first inMatchesToDisplay slots, whatever their rating.
                    if (deleted == false && hitRating * 100 > inRate)
                    {
                        string routerDataString = System.IO.Path.GetFileName(routerDataStrings[ix].ToString().Trim());
                        if (routerDataString != "")
                        {
                            if (toUpper)
                                routerDataString = routerDataString.ToUpper();
                            if (!hitRateList.ContainsKey(routerDataString))
                            {
                                string hitRateText = ((int)(hitRating * 100)).ToString();
                                hitRateList.Add(routerDataString, hitRateText);
                            }
                        }
                    }
                }
            }
            // Each of the first inMatchesToDisplay files is scored by a subject search against
            // Dictionary.ssl in the given folder.
            string searchFilePath = Path.Combine(vFolder, "Dictionary.ssl");
            int[] counter = new int[inMatchesToDisplay];
            int[] row = new int[inMatchesToDisplay];
            StringBuilder router = new StringBuilder();

            for (ix = 0; ix < inMatchesToDisplay; ix++)
            {
                // get new filename
                string filenew = SSSleuth.FilterFile(routerDataStrings[ix].ToString());
                string file = System.IO.Path.GetFileName(routerDataStrings[ix].ToString().Trim());
                // Empty or unfilterable files keep the default score 0. Any failing step of the
                // start, process and best-result sequence also resets the score and row to 0.
                if (file != "" && filenew != "")
                    if (!(SSS32.SubjectSearchStart(searchString, searchFilePath) &&
                        SSS32.SubjectSearchProcessData(filenew, filenew.Length) &&
                        SSS32.SubjectSearchGetBestResult(out counter[ix], out row[ix])))
                    {
                        counter[ix] = 0;
                        row[ix] = 0;
                    }
            }

            int tmp;
            bool doItAgain;

            // Bubble sort by score, highest first, moving each row number and buffer with its
            // score. Equal scores keep their order, because a pair is swapped only when the
            // earlier score is strictly smaller.
            do
            {
                doItAgain = false;

                for (int j = 1; j < inMatchesToDisplay; j++)
                {
                    if (counter[j - 1] < counter[j])
                    {
                        tmp = counter[j - 1];
                        counter[j - 1] = counter[j];
                        counter[j] = tmp;
                        tmp = row[j - 1];
                        row[j - 1] = row[j];
                        row[j] = tmp;
                        router = routerDataStrings[j - 1];
                        routerDataStrings[j - 1] = routerDataStrings[j];
                        routerDataStrings[j] = router;
                        doItAgain = true;
                    }
                }
            } while (doItAgain);

            for (ix = 0; ix < inMatchesToDisplay; ix++)
            {
                // Empty slots add only spaces; the final Trim removes them only at the ends.
                rescanDataString += " " + routerDataStrings[ix].ToString().Trim();
            }
            rescanDataString = rescanDataString.Trim();
            return rescanDataString;
        }

        public string GetResultLiteral(string searchString, string vFolder, int inRescanNumber, System.Collections.SortedList hitRateList, bool toUpper)
        {
            string rescanDataString = "";

            string filenew;
            int itemId;
            float hitRating;
            bool deleted;
            int ix;
            // inRescanNumber only raises the number of slots scanned; every qualifying hit is
            // returned, however many there are.
            int arraySze = (inRescanNumber < mMaxItemNo) ? mMaxItemNo : inRescanNumber;

            System.Text.StringBuilder[] routerDataStrings = new StringBuilder[arraySze];

            // Get all filesnames not deleted in folder.
            for (ix = 0; ix < arraySze; ix++)
            {
                routerDataStrings[ix] = new StringBuilder();
                routerDataStrings[ix].Capacity = 260;

                if (SSSleuth.QueryGetResult(ix, routerDataStrings[ix], out itemId, out deleted, out hitRating))
                {
                    // Fixed threshold: the percent must be strictly above 20.
                    if (deleted == false && hitRating * 100 > 20)
                    {
                        // get filtered data
                        filenew = SSSleuth.FilterFile(routerDataStrings[ix].ToString().Trim());

                        // check for literal match
                        int lociator = filenew.IndexOf(searchString);
                        // If there is no match, one Replace pass turns each pair of spaces into
                        // one space, so three spaces become two, and the search is tried once
                        // more.
                        if (lociator < 0)
                        {
                            filenew = filenew.Replace("  ", " ");
                            lociator = filenew.IndexOf(searchString);
                        }

                        if (lociator >= 0)
                        {
                            string substr = filenew.Substring(lociator, searchString.Length);
                            // IndexOf(string) compares using the current culture, so this ordinal
                            // equality check confirms an exact match.
                            if (substr == searchString)
                            {
                                // found a literal match
                                rescanDataString += " " + routerDataStrings[ix].ToString().Trim();

                                string routerDataString = System.IO.Path.GetFileName(routerDataStrings[ix].ToString().Trim());
                                if (toUpper)
                                    routerDataString = routerDataString.ToUpper();
                                // Literal matches are recorded as "100" unless the name already
                                // has a rate.
                                if (!hitRateList.ContainsKey(routerDataString))
                                    hitRateList.Add(routerDataString, "100");
                            }
                        }
                    }
                }
            }
            rescanDataString = rescanDataString.Trim();
            return rescanDataString;
        }
    }
}
