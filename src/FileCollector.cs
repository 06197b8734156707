/*
 * Walks the given files and folders breadth-first, handing each unseen file to a callback. Only
 * files whose conversion type has at least one target are kept. CollectFileList drives
 * CollectFiles with a callback that checks HasPossibleConversion, records each accepted file with
 * its base folder and reports the running count. A case-insensitive set shared across all input
 * paths drops duplicates.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using ObroTra.BaseTools.Rules.Actions;

internal static class FileCollector
{
	/// <summary>
	/// 递归处理输入路径，回调每个找到的文件。文件枚举过程中会响应取消请求。
	/// </summary>
	/// <param name="paths">输入路径集合，支持文件或目录。</param>
	/// <param name="recursive">是否递归进入子目录。</param>
	/// <param name="onFile">文件回调，返回 <c>false</c> 时立即停止遍历。</param>
	/// <param name="cancellationToken">用于取消枚举流程的取消令牌。</param>
	internal static void CollectFiles(
		string[] paths,
		bool recursive,
		Func<string, string, bool> onFile,
		CancellationToken cancellationToken)
	{
		var seenFiles = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

		foreach (var path in paths)
		{
			cancellationToken.ThrowIfCancellationRequested();

			// Files named directly skip the temporary-file check and use their own folder as the
			// base.
			if (File.Exists(path))
			{
				if (!seenFiles.Add(path))
				{
					continue;
				}

				// A false return ends the whole walk, including any input paths not yet visited.
				if (!onFile(path, Path.GetDirectoryName(path) ?? string.Empty))
				{
					return;
				}

				continue;
			}

			if (!Directory.Exists(path))
			{
				continue;
			}

			// A drive root such as C:\ keeps its separator, and is its own base.
			var root = Path.GetPathRoot(path) == path ? path : path.TrimEnd('\\', '/');
			// The base is the selected folder's parent. For C:\Docs\ the root is C:\Docs, and
			// every file found beneath it reports C:\ as its base.
			var relativeBase = Path.GetDirectoryName(root) ?? root;
			var queue = new Queue<string>();
			queue.Enqueue(root);

			while (queue.Count > 0)
			{
				var dir = queue.Dequeue();

				// Any other error, whether from listing a folder or thrown by the callback,
				// abandons that folder and any subfolders not yet queued, and the walk moves on to
				// the next queued folder.
				try
				{
					foreach (var file in Directory.EnumerateFiles(dir))
					{
						cancellationToken.ThrowIfCancellationRequested();

						if (PathUtil.IsTemporaryFile(file))
						{
							continue;
						}

						if (!seenFiles.Add(file))
						{
							continue;
						}

						if (!onFile(file, relativeBase))
						{
							return;
						}
					}

					if (!recursive)
					{
						continue;
					}

					foreach (var sub in Directory.EnumerateDirectories(dir))
					{
						queue.Enqueue(sub);
					}
				}
				catch (OperationCanceledException)
				{
					// 向上传播取消异常。
					throw;
				}
				catch (Exception)
				{
				}
			}
		}
	}

	/// <summary>
	/// 判断指定文件是否至少存在一条匹配的翻译规则。
	/// </summary>
	/// <param name="filePath">待判断的源文件路径。</param>
	/// <param name="cache">按转换类型缓存匹配结果的字典。</param>
	/// <returns>存在匹配规则时返回 <c>true</c>，否则返回 <c>false</c>。</returns>
	internal static bool HasPossibleConversion(
		string filePath,
		Dictionary<string, string[]> cache)
	{
		var conversionType = DocConversionAction.GetDocConversionFromFilename(filePath);
		// Results are cached per conversion type, so each type is looked up only once per scan.
		if (!cache.TryGetValue(conversionType, out var targets))
		{
			cache[conversionType] =
			targets = DocConversionAction.GetPossibleConversionTypesFor(conversionType);
		}

		return targets.Length > 0;
	}

	/// <summary>
	/// 递归扫描输入路径集合，返回其中至少命中一条规则的源文件。
	/// </summary>
	/// <param name="paths">输入路径集合，支持文件或目录。</param>
	/// <param name="recursive">是否递归扫描子目录。</param>
	/// <param name="sourceMappings">保存“完整源路径 -> 目标目录”映射的字典。</param>
	/// <param name="onProgress">每发现一个文件时触发的进度回调。</param>
	/// <param name="cancellationToken">用于取消扫描流程的取消令牌。</param>
	/// <returns>命中规则的源文件路径数组。</returns>
	internal static string[] CollectFileList(
		string[] paths,
		bool recursive,
		Dictionary<string, string> sourceMappings,
		Action<int> onProgress,
		CancellationToken cancellationToken)
	{
		var sourceFiles = new List<string>();
		var targetCountCache = new Dictionary<string, string[]>();
		CollectFiles(paths, recursive, (filePath, relativeBase) =>
		{
			if (!HasPossibleConversion(filePath, targetCountCache))
			{
				return true;
			}

			sourceFiles.Add(filePath);

			// key 是实际源文件，value 是对应的递归相对目录。
			if (sourceMappings != null)
			{
				sourceMappings[filePath] = relativeBase;
			}
			// This is called only for accepted files, with the count so far, for example 3 after
			// the third match.
			onProgress(sourceFiles.Count);
			return true;
		}, cancellationToken);

		return sourceFiles.ToArray();
	}
}
