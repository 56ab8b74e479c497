using LibraryManager.Application.Models;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace LibraryManager.Application.Services
{
    /// <summary>
    /// ローカルレジストリにアクセスするサービス
    /// </summary>
    public interface ILocalRegistryService
    {
        /// <summary>
        /// ライブラリ一覧を取得します。
        /// </summary>
        /// <returns>ライブラリ一覧</returns>
        Task<List<LibraryPackage>> GetAllLibrariesAsync(
            CancellationToken cancellationToken = default);
        /// <summary>
        /// ローカルレジストリの存在チェックを行います。
        /// </summary>
        /// <returns>チェック結果</returns>
        bool RegistryExists();
    }
}
