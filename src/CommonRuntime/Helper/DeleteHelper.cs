/*
 * Deletes a file or folder either for good or by moving it into the environment's deleted-data
 * folder under a unique name, and traces the reason before acting. Without an environment, every
 * call falls back to permanent deletion, whatever the caller asked for.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Security.AccessControl;
using VelneLio.CommonRuntime.IO;

namespace VelneLio.CommonRuntime.Helper
{
   public class DeleteHelper
   {
      /// <summary>
      /// May be null; then both delete methods ignore deletePermanently and delete for good.
      /// </summary>
      private readonly IDeleteEnvironment _environment;

      public DeleteHelper(IDeleteEnvironment environment)
      {
         _environment = environment;
      }

      public void DeleteFile(string filePath, string reasonToLog, bool deletePermanently)
      {
         // The move target comes from the environment, so without one there is nowhere to move the
         // file to.
         if (_environment == null)
         {
            deletePermanently = true;
         }

         if (deletePermanently)
         {
            Trace.WriteLine(string.Format("[DELETE] About to permanently delete file '{0}' because of reason: {1}", filePath, reasonToLog));
            SafeFileOperations.SafeDeleteFile(filePath);
         }
         else
         {
            // The GUID keeps repeated deletions of the same name from colliding, e.g. report.txt
            // becomes report.txt.<guid>.deleted inside the deleted-data folder.
            string toPath = PathHelper.Combine(
               _environment.DeletedDataFolderPath.FullName, 
               string.Format("{0}.{1}.deleted", Path.GetFileName(filePath), Guid.NewGuid()));
            Trace.WriteLine(string.Format("[DELETE] About to non-permanently delete file '{0}' by moving to '{1}' because of reason: {2}", filePath, toPath, reasonToLog));
            SafeFileOperations.SafeMoveFile(filePath, toPath);
         }
      }

      public void DeleteFolder(string folderPath, string reasonToLog, bool deletePermanently)
      {
         // Same fallback as DeleteFile: no environment means no deleted-data folder.
         if (_environment == null)
         {
            deletePermanently = true;
         }

         if (deletePermanently)
         {
            Trace.WriteLine(string.Format("About to permanently delete folder '{0}' because of reason: {1}", folderPath, reasonToLog));
            SafeFileOperations.SafeDeleteDirectory(folderPath);
         }
         else
         {
            // Target is named as in DeleteFile, from the folder's last path segment plus a GUID
            // and the .deleted suffix.
            string toPath = PathHelper.Combine(
               _environment.DeletedDataFolderPath.FullName, 
               string.Format("{0}.{1}.deleted", Path.GetFileName(folderPath), Guid.NewGuid()));
            Trace.WriteLine(string.Format("About to non-permanently delete file '{0}' by moving to '{1}' because of reason: {2}", folderPath, toPath, reasonToLog));
            // Moves the whole folder, contents included, in one Directory.Move call.
            Directory.Move(folderPath, toPath);
         }
      }
   }
}
