/*
 * Manages library state for a project: it loads a snapshot of that state, lists every library, and
 * attaches or detaches one library by name. Loading, attaching and detaching all return a
 * LibraryStateSnapshot wrapped in an OperationResult. IsAvailable is the only synchronous member.
 */
using LibraryManager.Application.Models;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace LibraryManager.Application.Services
{
    /// <summary>
    /// It declares the same GetAllLibrariesAsync signature as ILocalRegistryService but does not
    /// inherit that interface.
    /// </summary>
    internal interface ILibraryManagerService
    {
        /// <summary>
        /// ライブラリの状態を読み込みます。
        /// </summary>
        /// <param name="cancellationToken">キャンセル トークン</param>
        /// <returns>読込結果</returns>
        Task<OperationResult<LibraryStateSnapshot>> LoadLibraryStateAsync(
            CancellationToken cancellationToken = default);
        /// <summary>
        /// Returns a bare list rather than an OperationResult, unlike the members that load or
        /// change state.
        /// </summary>
        Task<List<LibraryPackage>> GetAllLibrariesAsync(
            CancellationToken cancellationToken = default);
        /// <summary>
        /// ライブラリをプロジェクトにアタッチします。
        /// </summary>
        /// <param name="libraryName">ライブラリ名</param>
        /// <param name="cancellationToken">キャンセル トークン</param>
        Task<OperationResult<LibraryStateSnapshot>> AttachLibraryAsync(
            string libraryName,
            CancellationToken cancellationToken = default);
        /// <summary>
        /// ライブラリをプロジェクトからデタッチします。
        /// </summary>
        /// <param name="libraryName">ライブラリ名</param>
        /// <param name="cancellationToken">キャンセル トークン</param>
        Task<OperationResult<LibraryStateSnapshot>> DetachLibraryAsync(
            string libraryName,
            CancellationToken cancellationToken = default);
        /// <summary>
        /// 利用可能かどうかを判断します。
        /// </summary>
        /// <returns><c>true</c>: 利用可能, <c>false</c>: 利用不可</returns>
        bool IsAvailable();
    }
}
