/*
 * File access used by the application: checking whether a file exists, scanning a directory with a
 * search pattern and depth, and reading a file as a string.
 */
using System.IO;
using System.Threading.Tasks;
using FunctionalProgramming;

namespace Application;

public interface IFileSystemManager
{
    bool ExistsFile(string fileName);
    Task<FList<string>> ScanDirectory(string path, string searchPattern, SearchOption searchOption);
    Task<string> ReadFile(string fileName);
}
