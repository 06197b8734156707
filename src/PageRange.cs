using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

/// <summary>
/// 页码范围解析器，负责把 PageRange 表达式解析为可判定/可枚举的对象。
/// </summary>
/// <remarks>
/// 支持的语法（以英文逗号 <c>,</c> 或分号 <c>;</c> 分隔多个子表达式）：
/// <list type="bullet">
///   <item><description><c>N</c> —— 单页，例如 <c>3</c> 表示第 3 页。</description></item>
///   <item><description><c>N-M</c> —— 闭区间，例如 <c>1-5</c> 表示第 1 到第 5 页（含两端）。</description></item>
///   <item><description><c>N-</c> —— 开放区间，例如 <c>10-</c> 表示从第 10 页起到文档末尾。</description></item>
///   <item><description><c>-M</c> —— 开放区间，例如 <c>-5</c> 等价于 <c>1-5</c>。</description></item>
/// </list>
/// 不支持负数页码、不支持小数。页码均从 1 开始计数。
/// </remarks>
public sealed class PageRange
{
    /// <summary>已解析的闭区间列表，元素为 [起始页码, 结束页码]（均含端点）。</summary>
    private readonly List<int[]> _intervals = new List<int[]>();

    /// <summary>
    /// 构造一个仅用于静态解析入口使用的解析器实例。
    /// </summary>
    private PageRange() { }

    /// <summary>
    /// 解析 PageRange 表达式为解析器实例。
    /// </summary>
    /// <param name="pageRangeExpression">
    /// 页码范围表达式，形如 <c>1-3,5,8-</c>；
    /// 为 <c>null</c> 或全空白时按「全部页码」处理。
    /// </param>
    /// <returns>
    /// 解析成功时返回 <see cref="PageRange"/> 实例；
    /// 「全部页码」语义时返回 <c>null</c>。
    /// </returns>
    /// <exception cref="FormatException">
    /// 当表达式包含非法语法（如出现非数字字符、负数页码、起止顺序颠倒的区间等）时抛出。
    /// </exception>
    public static PageRange Parse(string pageRangeExpression)
    {
        string errorMessage;
        PageRange parser;
        if (!TryParse(pageRangeExpression, out parser, out errorMessage))
        {
            throw new FormatException(errorMessage);
        }
        return parser;
    }

    /// <summary>
    /// 尝试解析 PageRange 表达式。
    /// </summary>
    /// <param name="pageRangeExpression">页码范围表达式，形如 <c>1-3,5,8-</c>。</param>
    /// <param name="parser">解析成功时返回的解析器实例；失败或「全部页码」语义时为 <c>null</c>。</param>
    /// <param name="errorMessage">解析失败时的错误定位信息，成功时为 <c>null</c>。</param>
    /// <returns>解析成功返回 <c>true</c>，失败返回 <c>false</c>（不抛异常）。</returns>
    public static bool TryParse(string pageRangeExpression, out PageRange parser, out string errorMessage)
    {
        parser = null;
        errorMessage = null;

        if (string.IsNullOrWhiteSpace(pageRangeExpression))
        {
            // 空表达式视为「全部页码」。
            return true;
        }

        PageRange result = new PageRange();
        string[] parts = pageRangeExpression.Split(new char[] { ',', ';' }, StringSplitOptions.RemoveEmptyEntries);
        for (int i = 0; i < parts.Length; i++)
        {
            string part = parts[i].Trim();
            if (part.Length == 0)
            {
                continue;
            }

            int start;
            int end;
            int dashIndex = part.IndexOf('-');
            if (dashIndex < 0)
            {
                // 单页：N
                if (!TryParsePageNumber(part, out start))
                {
                    errorMessage = "PageRange 解析失败，非法页码片段 '" + part + "'。";
                    return false;
                }
                end = start;
            }
            else
            {
                string leftPart = part.Substring(0, dashIndex).Trim();
                string rightPart = part.Substring(dashIndex + 1).Trim();

                start = 1;
                end = int.MaxValue;
                if (leftPart.Length > 0 && !TryParsePageNumber(leftPart, out start))
                {
                    errorMessage = "PageRange 解析失败，非法页码片段 '" + leftPart + "'。";
                    return false;
                }
                if (rightPart.Length > 0 && !TryParsePageNumber(rightPart, out end))
                {
                    errorMessage = "PageRange 解析失败，非法页码片段 '" + rightPart + "'。";
                    return false;
                }
                if (end < start)
                {
                    errorMessage = "PageRange 解析失败，非法页码片段 '" + part + "' 起始页大于结束页。";
                    return false;
                }
            }

            result._intervals.Add(new int[] { start, end });
        }

        if (result._intervals.Count == 0)
        {
            // 仅含分隔符或全部段均为空等情况：视为「全部页码」。
            return true;
        }

        parser = result;
        return true;
    }

    /// <summary>
    /// 判定指定 1-based 页码是否命中任一区间。
    /// </summary>
    /// <param name="pageNumber">要判定的 1-based 页码。</param>
    /// <returns>命中任一区间返回 <c>true</c>，否则返回 <c>false</c>。</returns>
    public bool Contains(int pageNumber)
    {
        for (int i = 0; i < _intervals.Count; i++)
        {
            if (pageNumber >= _intervals[i][0] && pageNumber <= _intervals[i][1])
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// 将解析结果展开为显式页码列表。
    /// </summary>
    /// <remarks>
    /// 开区间 <c>N-</c> 的右端取自 <paramref name="pageCount"/>；
    /// 越界的区间自动裁剪至 1 至 <paramref name="pageCount"/>。
    /// 在 <paramref name="pageCount"/> 无效时返回空列表（而非异常）。
    /// </remarks>
    /// <param name="pageCount">文档的物理总页数。</param>
    /// <returns>升序排列的命中页码列表。</returns>
    public List<int> GetPages(int pageCount)
    {
        return Enumerable.Range(1, Math.Max(0, pageCount)).Where(Contains).ToList();
    }

    /// <summary>
    /// 以 <c>1-3,5-5,8-...</c> 形态序列化。
    /// </summary>
    /// <returns>区间顺序与解析时一致。</returns>
    public override string ToString()
    {
        return string.Join(",", _intervals.Select(interval => interval[0] + "-" + interval[1]));
    }

    /// <summary>
    /// 将 <see cref="ObroTra.BaseTools.Rules.Actions.ConversionDetail.PageRange"/> 直接转换为解析器实例的便捷入口。
    /// </summary>
    /// <remarks>
    /// 当 <paramref name="conversionDetail"/> 或其 PageRange 为空时按「全部页码」处理并返回 <c>null</c>；
    /// PageRange 语法非法时同样返回 <c>null</c>，不抛异常。
    /// </remarks>
    /// <param name="conversionDetail">待解析的转换详情对象，可为 <c>null</c>。</param>
    /// <returns>页码范围有效时返回对应的解析器实例，否则返回 <c>null</c>。</returns>
    public static PageRange ParseDetail(ObroTra.BaseTools.Rules.Actions.ConversionDetail conversionDetail)
    {
        PageRange parser;
        string errorMessage;
        if (TryParse(conversionDetail?.PageRange, out parser, out errorMessage))
        {
            return parser;
        }
        return null;
    }

    /// <summary>
    /// 解析单段纯数字页码。
    /// </summary>
    /// <param name="text">待解析的页码文本，例如 "3"。</param>
    /// <param name="pageNumber">解析出的页码。</param>
    /// <returns>解析成功且页码不小于 1 时返回 <c>true</c>，否则返回 <c>false</c>。</returns>
    private static bool TryParsePageNumber(string text, out int pageNumber)
    {
        if (!int.TryParse(text, NumberStyles.None, CultureInfo.InvariantCulture, out pageNumber))
        {
            return false;
        }
        return pageNumber >= 1;
    }
}
