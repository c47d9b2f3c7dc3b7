using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using SyteVia.Common.Serialization;
using SyteVia.DownloadManager.Configuration;

namespace SyteVia.DownloadManager.Library
{
    /// <summary>
    /// The download manager's saved list of files, kept as XML in the user's application data.
    /// </summary>
    public static class DmHelper
    {
        /// <summary>
        /// One lock guards every read and write of the list file within this process. Nested calls
        /// on the same thread re-enter it.
        /// </summary>
        private static readonly object syncLock = new object();

        public static string GetDataFolder(string distributorName, string productName)
        {
            return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), distributorName, productName);
        }

        private static string GetFilePath()
        {
            return Path.Combine(GetDataFolder(DMConfig.Instance.DistributorName, DMConfig.Instance.ProductName), "DownloadManagerFiles.xml");
        }

        public static List<FileDownloadEx> GetDownloadManagerFiles()
        {
            lock (syncLock)
            {
                string path = GetFilePath();
                if (!File.Exists(path))
                    return new List<FileDownloadEx>();

                // A file that loads as null gives an empty list. The loaded entries come back
                // renumbered from 0.
                return SortFileDownloads(SerializationBase.Load<List<FileDownloadEx>>(path)) ?? new List<FileDownloadEx>();
            }
        }

        public static void SaveDownloadManagerFiles(List<FileDownloadEx> files)
        {
            lock (syncLock)
            {
                // Sorting renumbers the caller's own objects before saving, so the file always
                // holds Sequence values 0 to n-1.
                SerializationBase.Save(SortFileDownloads(files), GetFilePath());
            }
        }

        public static void AddDownloadManagerFiles(List<FileDownloadEx> files)
        {
            lock (syncLock)
            {
                List<FileDownloadEx> saved = GetDownloadManagerFiles();
                // New files are placed after the saved ones and keep their own order. For example,
                // with 3 saved files (0 to 2), new files 0 and 1 become 3 and 4. This changes the
                // caller's objects.
                files.ForEach(o => o.Sequence += saved.Count);
                saved.AddRange(files);
                SaveDownloadManagerFiles(saved);
            }
        }

        public static void RemoveDownloadManagerFile(FileDownloadEx file)
        {
            lock (syncLock)
            {
                List<FileDownloadEx> saved = GetDownloadManagerFiles();
                // Every entry with the same DriverGuid is removed, not only this instance.
                saved.RemoveAll(o => o.DriverGuid == file.DriverGuid);
                SaveDownloadManagerFiles(saved);
            }
        }

        public static void MoveFileDownloadUp(List<FileDownloadEx> files, FileDownloadEx file)
        {
            SwapWithNeighbour(files, file, -1);
        }

        public static void MoveFileDownloadDown(List<FileDownloadEx> files, FileDownloadEx file)
        {
            SwapWithNeighbour(files, file, 1);
        }

        /// <summary>
        /// Orders the files by Sequence and numbers them from 0 in that order.
        /// </summary>
        public static List<FileDownloadEx> SortFileDownloads(List<FileDownloadEx> files)
        {
            if (files == null)
                return null;

            // OrderBy is stable, so entries with equal Sequence values keep their list order.
            // Renumbering changes the objects that are shared with the caller's list.
            List<FileDownloadEx> sorted = files.OrderBy(o => o.Sequence).ToList();
            for (int i = 0; i < sorted.Count; i++)
                sorted[i].Sequence = i;
            return sorted;
        }

        private static void SwapWithNeighbour(List<FileDownloadEx> files, FileDownloadEx file, int offset)
        {
            // Sorting renumbers the same objects that files holds, so list indexes match Sequence
            // values. Only the Sequence values are swapped, and the order of files is left as it
            // was. A null list throws at FindIndex.
            List<FileDownloadEx> sorted = SortFileDownloads(files);
            int index = sorted.FindIndex(o => o.DriverGuid == file.DriverGuid);
            int neighbour = index + offset;
            // A file that is not found, or a move past either end, does nothing.
            if (index < 0 || neighbour < 0 || neighbour >= sorted.Count)
                return;

            // Example: with Sequence values 0, 1 and 2, moving the file at index 1 up gives it 0
            // and gives the former first file 1.
            sorted[index].Sequence = neighbour;
            sorted[neighbour].Sequence = index;
        }
    }
}
