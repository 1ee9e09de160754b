/*
 * Declares the handling of downloaded portal files. Directory listing responses are processed
 * singly or as an array, files are fetched and archived by string id, and retrieval is done by
 * return type or for non-parsed items.
 */
using cyviRix.FrameworkBO.Services.Financials.Models;
using cyviRix.FrameworkBO.TransactionPortal;

namespace cyviRix.FrameworkBO.Services.Financials.Interfaces
{
    public interface IEmedixdownloadedFilesService
    {        
        bool ArchiveFile(string ID);
        RequestFileResponse GetFile(string fileId);
        bool ProcessDirectoryListResponse(DirectoryListResponse response);
        bool ProcessDirectoryListResponses(DirectoryListResponse[] responses);       
        void RetrieveNonParsed();
        bool RetrieveType(TransactionPortalReturnTypeEnum type);
    }
}
