using System;
using System.ComponentModel;

namespace RALDALIN.Client.Infrastructure
{
    /// <summary>
    /// 日志类型
    /// </summary>
    public enum LogType
    {
        /// <summary>
        /// 系统重要日志
        /// </summary>
        Importance = 1,
        /// <summary>
        /// 错误日志
        /// </summary>
        Error = 2,
        /// <summary>
        /// 警告日志
        /// </summary>
        Warning = 3,
        /// <summary>
        /// 使用记录日志
        /// </summary>
        Information = 4,
        /// <summary>
        /// 调试日志
        /// </summary>
        Debug = 5,
        /// <summary>
        /// 性能跟踪日志
        /// </summary>
        Trace = 6,
        /// <summary>
        /// 框架自己的日志
        /// </summary>
        Framework = 7,

        // The names below are the ones the programs pass to WriteLog. Each stands for one of the
        // seven types above: its value is that type times 100 plus a number, and LogParams
        // records it as that type, so its trace configuration, trace level and name apply.

        /// <summary>
        /// 异常、致命错误：记作 Error
        /// </summary>
        Exception = 201,
        Exceptions = 202,
        Execption = 203,
        ExceptionMessage = 204,
        Fatal = 205,
        ERROR = 206,
        ErrorLog = 207,
        ApiError = 208,
        系统异常 = 209,
        error = 210,

        /// <summary>
        /// 警告：记作 Warning
        /// </summary>
        Warn = 301,

        /// <summary>
        /// 一般记录：记作 Information
        /// </summary>
        Info = 401,
        Default = 402,
        Loggers = 403,
        Business = 404,
        Service = 405,
        System = 406,
        Notice = 407,
        OperationLog = 408,
        Text = 409,
        File = 410,
        FileLog = 411,
        DataBase = 412,
        Both = 413,
        Dg = 414,
        HHLog = 415,
        log = 416,
        消息队列操作 = 417
    }

    /// <summary>
    /// 日志跟踪等级
    /// </summary>
    public enum LogTraceLevel
    {
        /// <summary>
        /// 不限制
        /// </summary>
        None = 0,
        /// <summary>
        /// 系统重要日志
        /// </summary>
        Importance = 1,
        /// <summary>
        /// 错误日志
        /// </summary>
        Error = 2,
        /// <summary>
        /// 警告日志
        /// </summary>
        Warning = 3,
        /// <summary>
        /// 使用记录日志
        /// </summary>
        Information = 4,
        /// <summary>
        /// 调试日志
        /// </summary>
        Debug = 5,
        /// <summary>
        /// 性能跟踪日志
        /// </summary>
        Trace = 6,
        /// <summary>
        /// 框架自己的日志
        /// </summary>
        Framework = 7
    }

    /// <summary>
    /// IIS权限等级
    /// </summary>
    public enum IISAuthorizationLevel
    {
        /// <summary>
        /// 无权限
        /// </summary>
        None = 0,
        /// <summary>
        /// 运行脚本
        /// </summary>
        ScriptOnly = 1,
        /// <summary>
        /// 脚本和可执行程序
        /// </summary>
        ScriptAndExecute = 2
    }

    /// <summary>
    /// 数据类型
    /// </summary>
    public enum DataType
    {
        /// <summary>
        /// 字符
        /// </summary>
        String = 0,
        /// <summary>
        /// 整数
        /// </summary>
        Int32 = 1,
        /// <summary>
        /// 小数
        /// </summary>
        Decimal = 2,
        /// <summary>
        /// 逻辑
        /// </summary>
        Boolean = 3,
        /// <summary>
        /// 时间
        /// </summary>
        DateTime = 4,
        /// <summary>
        /// 唯一标识
        /// </summary>
        Guid = 5
    }

    /// <summary>
    /// 查询运算符
    /// </summary>
    public enum QueryOperator
    {
        /// <summary>
        /// 等于
        /// </summary>
        Equal = 0,
        /// <summary>
        /// 不等于
        /// </summary>
        NotEqual = 1,
        /// <summary>
        /// 大于
        /// </summary>
        Greater = 2,
        /// <summary>
        /// 大于等于
        /// </summary>
        GreaterEqual = 3,
        /// <summary>
        /// 小于
        /// </summary>
        Less = 4,
        /// <summary>
        /// 小于等于
        /// </summary>
        LessEqual = 5,
        /// <summary>
        /// 包含
        /// </summary>
        Like = 6,

        // The names below are the programs' own names for the operators above; each has the
        // value of the operator it stands for.

        /// <summary>
        /// 等于
        /// </summary>
        Exact = Equal,
        equal = Equal,
        等于 = Equal,
        Default = Equal,

        /// <summary>
        /// 包含（前缀、后缀匹配也按包含查询）
        /// </summary>
        Contains = Like,
        Contain = Like,
        Include = Like,
        IsLike = Like,
        IsLikeString = Like,
        LIKE = Like,
        like = Like,
        LikeAll = Like,
        LikeFormat = Like,
        LikeKeyword = Like,
        FuzzyQuery = Like,
        Circle = Like,
        LeftLike = Like,
        StartLike = Like,
        ContainsBegin = Like,
        LikeRight = Like,
        fuzzyQueryRight = Like,
        KeyWords = Like,
        StartsWith = Like,
        LikePattern = Like,

        /// <summary>
        /// 在列表中：值为逗号分隔的列表，如 1,2,3（按 AddInWhere 处理）
        /// </summary>
        In = 7
    }

    /// <summary>
    /// 窗口打开目标
    /// </summary>
    public enum WindowOpenTarget
    {
        /// <summary>
        /// 新窗口
        /// </summary>
        [Description("新窗口")]
        Blank = 0,
        /// <summary>
        /// 本窗口
        /// </summary>
        [Description("本窗口")]
        Self = 1,
        /// <summary>
        /// 框架
        /// </summary>
        [Description("框架")]
        Framework = 2
    }

    /// <summary>
    /// 浮动方向
    /// </summary>
    public enum FloatDirection
    {
        /// <summary>
        /// 无
        /// </summary>
        none = 0,
        /// <summary>
        /// 左浮动
        /// </summary>
        left = 1,
        /// <summary>
        /// 右浮动
        /// </summary>
        right = 2
    }

    /// <summary>
    /// 控件类型
    /// </summary>
    public enum ControlType
    {
        /// <summary>
        /// 文本框
        /// </summary>
        TextBox = 0,
        /// <summary>
        /// 下拉菜单
        /// </summary>
        DropDownList = 1,
        /// <summary>
        /// 复选框
        /// </summary>
        CheckBox = 2,
        /// <summary>
        /// 单选框
        /// </summary>
        RadioButton = 3
    }

    /// <summary>
    /// 树控件加载模式
    /// </summary>
    public enum TreeViewLoadMode
    {
        /// <summary>
        /// 同步加载所有节点
        /// </summary>
        Sync = 0,
        /// <summary>
        /// 异步分步加载节点
        /// </summary>
        Async = 1
    }

    /// <summary>
    /// 验证规则
    /// </summary>
    public enum ValidateRule
    {
        /// <summary>
        /// 必需
        /// </summary>
        IsRequired = 0,
        /// <summary>
        /// 数字格式
        /// </summary>
        IsNumber = 1,
        /// <summary>
        /// 整数格式
        /// </summary>
        IsInt = 2,
        /// <summary>
        /// 日期格式
        /// </summary>
        IsDate = 3,
        /// <summary>
        /// 最大长度
        /// </summary>
        MaxLength = 4,
        /// <summary>
        /// 最小长度
        /// </summary>
        MinLength = 5,
        /// <summary>
        /// 最大值
        /// </summary>
        MaxValue = 6,
        /// <summary>
        /// 最小值
        /// </summary>
        MinValue = 7,
        /// <summary>
        /// 数值匹配性
        /// </summary>
        EqualTo = 8,
        /// <summary>
        /// 电子邮件格式
        /// </summary>
        IsEmail = 9,
        /// <summary>
        /// IP地址格式
        /// </summary>
        IsIPAddress = 10,
        /// <summary>
        /// 中国身份证格式
        /// </summary>
        IsIdCard = 11
    }

    /// <summary>
    /// 表单提交方式
    /// </summary>
    public enum FormSubmitType
    {
        /// <summary>
        /// get
        /// </summary>
        Get = 0,
        /// <summary>
        /// post
        /// </summary>
        Post = 1
    }

    /// <summary>
    /// 文件上传类型
    /// </summary>
    public enum FileUploadType
    {
        /// <summary>
        /// 单文件上传
        /// </summary>
        Single = 0,
        /// <summary>
        /// 多文件上传
        /// </summary>
        Multiple = 1
    }

    /// <summary>
    /// 布尔值
    /// </summary>
    public enum BoolValue
    {
        /// <summary>
        /// 否
        /// </summary>
        [Description("否")]
        No = 0,
        /// <summary>
        /// 是
        /// </summary>
        [Description("是")]
        Yes = 1
    }

    /// <summary>
    /// 事件类型
    /// </summary>
    public enum EventType
    {
        /// <summary>
        /// 点击事件
        /// </summary>
        Click = 0,
        /// <summary>
        /// 鼠标经过事件
        /// </summary>
        MouseOver = 1
    }

    /// <summary>
    /// 窗口状态
    /// </summary>
    public enum WindowStatus
    {
        /// <summary>
        /// 正常化
        /// </summary>
        Normal = 1,
        /// <summary>
        /// 最小化
        /// </summary>
        Min = 2,
        /// <summary>
        /// 最大化
        /// </summary>
        Max = 3
    }

    /// <summary>
    /// Flag values match the Win32 SWP_ constants taken by SetWindowPos, so they must keep these
    /// exact bits. Combine them with bitwise OR, for example Nosize | Nomove | NoZOrder gives
    /// 0x0007, which changes only visibility or frame.
    /// </summary>
    [Flags]
    public enum WindowPositionFlags
    {
        /// <summary>
        /// With this bit set, the width and height arguments are ignored, so zero can be passed for
        /// them.
        /// </summary>
        Nosize = 0x0001,          // !< Retains the current size (ignores the cx and cy).
        Nomove = 0x0002,          // !< Retains the current position (ignores X and Y).
        /// <summary>
        /// Use this with Nomove and Nosize to show or hide a window without disturbing its stacking
        /// order.
        /// </summary>
        NoZOrder = 0x0004,        // !< Retains the current Z order (ignores the hWndInsertAfter parameter).
        NoReDraw = 0x0008,        // !< Does not cause a WM_PAINT message.
        NoActivate = 0x0010,      // !< Does not activate the window.
        DrawFrame = 0x0020,       // !< Draws a frame around window.
        ShowWindow = 0x0040,      // !< Displays the window.
        HideWindow = 0x0080,      // !< Hides the window.
        /// <summary>
        /// This forces a full repaint of the client area, which costs more than letting the system
        /// copy the old bits.
        /// </summary>
        NoCopyBits = 0x0100,      // !< Discards the entire contents of the client area and causes the application to receive a WM_PAINT message.
        NoOwnerZOrder = 0x0200,   // !< Keeps the owner window from being activated.
        /// <summary>
        /// 0x4000 deliberately skips 0x0400 through 0x2000. Adding a member in that gap only works
        /// if it matches the Win32 bit exactly.
        /// </summary>
        AsyncWindowPos = 0x4000,  // !< If the calling thread and the thread that owns the window are attached to different input queues, the system posts the request
        // !<to the thread that owns the window. This prevents the calling thread from blocking its execution while other threads process the request.
    }

    /// <summary>
    /// 模拟鼠标点击操作
    /// </summary>
    public enum WindowsMessage
    {
        /// <summary>
        /// Values are Win32 message ids sent to a window handle. Close is WM_CLOSE, so the target
        /// may still ask to confirm or refuse.
        /// </summary>
        Close = 0x10,
        /// <summary>
        /// This is BM_CLICK, a button message, so it only has an effect when sent to a button
        /// control.
        /// </summary>
        Click = 0xF5,
        /// <summary>
        /// This is WM_SETTEXT. The text travels in lParam, so the caller must marshal a string
        /// pointer rather than a number.
        /// </summary>
        InputText = 0x0C,

        /// <summary>
        /// Keyboard messages go to the window that has focus. Sending KeyDown without a matching
        /// KeyUp can leave the key looking held.
        /// </summary>
        KeyDown = 0x0100,
        KeyUp = 0x0101,

        /// <summary>
        /// The Sys variants are the messages used while Alt is held or for system keys such as F10.
        /// </summary>
        SysKeyDown = 0x0104,
        SysKeyUp = 0x0105,

        /// <summary>
        /// For mouse messages, lParam packs the client coordinates as y in the high word and x in
        /// the low word. For example, x=10 and y=20 gives 0x0014000A.
        /// </summary>
        MouseMove = 0x200,

        LeftButtonDown = 0x201,
        RightButtonDown = 0x204,
        MiddleButtonDown = 0x207,
        /// <summary>
        /// 前键按下后释放，相当于鼠标点击操作
        /// </summary>
        LeftButtonUp = 0x202,
        /// <summary>
        /// Each button's Up value is its Down value plus one. A click means sending Down and then
        /// Up.
        /// </summary>
        RightButtonUp = 0x205,
        MiddleButtonUp = 0x208,

        /// <summary>
        /// The double-click messages are only generated by windows whose class has CS_DBLCLKS.
        /// Sending them directly bypasses that check.
        /// </summary>
        LeftButtonDBLCLK = 0x203,
        RightButtonDBLCLK = 0x206,
        MiddleButtonDBLCLK = 0x209,

        /// <summary>
        /// This is WM_HOTKEY, posted to the window that registered the hotkey with the KeyModifiers
        /// combination below.
        /// </summary>
        HotKey = 0x312,
    }

    /// <summary>
    /// 调用序号作为参数
    /// </summary>
    /// <param name="code"></param>
    /// <param name="wParam"></param>
    /// <param name="lParam"></param>  
    /// <returns></returns>
    public delegate int HookProc(int code, WindowsMessage wParam, IntPtr lParam);

    /// <summary>
    /// These bits map to the dwFlags of the Win32 keybd_event. KeyDown is 0, so HasFlag(KeyDown) is
    /// always true. Test for KeyUp instead.
    /// </summary>
    [Flags]
    public enum KeybdFlags
    {
        /// <summary>
        /// 使扩展键起作用
        /// </summary>
        ExtendedKey = 0x0001,
        /// <summary>
        /// 按下键
        /// </summary>
        KeyDown = 0x0000,
        /// <summary>
        /// 松开键
        /// </summary>
        KeyUp = 0x0002,
    }

    /// <summary>
    /// 组合键
    /// </summary>
    [Flags]
    public enum KeyModifiers
    {
        /// <summary>
        /// These are modifier bits for RegisterHotKey, combined by OR. For example, Ctrl | Shift =
        /// 6.
        /// </summary>
        None = 0,
        Alt = 1,
        Ctrl = 2,
        Shift = 4,
        /// <summary>
        /// WindowsKey is 8, the MOD_WIN value. Any new modifier must use the next Win32 bit instead
        /// of renumbering these.
        /// </summary>
        WindowsKey = 8
    }

    /// <summary>
    /// 该值描述了允许修改或扩展菜单的方式
    /// </summary>
    public enum MenuLinkProperty
    {
        /// <summary>
        /// Members are numbered from 0 in declaration order. Reordering them changes any value that
        /// is stored or compared as an integer.
        /// </summary>
        ID = 0,
        ParentID = 1,
        Level = 2,
        FloatDirection = 3,
        SortID = 4,
        IsExpand = 5,
        Text = 6,
        URL = 7,
        Target = 8,
        TargetName = 9,
        ImageURL = 10,
        Description = 11,
        IsImportance = 12,
        Title = 13,
        Rel = 14,
        IsSelected = 15
    }

    /// <summary>
    /// 编程语言
    /// </summary>
    public enum ProgramLanguage
    {
        /// <summary>
        /// The numbers are explicit so that persisted values stay stable when members are added.
        /// </summary>
        CSharp = 0,
        HTML = 1,
        CSS = 2,
        ASPX = 3
    }

    /// <summary>
    /// Member names are lowercase. If a name is used as text, such as via ToString, renaming it
    /// changes that output.
    /// </summary>
    public enum DialogType
    { ok = 0, error = 1, confirm = 2 }

    /// <summary>
    /// 超文本标记元素
    /// </summary>
    public enum HTag
    {
        /// <summary>
        /// The values run from 0, so h1 is 0 rather than 1. Do not use the value as the heading
        /// level.
        /// </summary>
        h1 = 0,
        h2 = 1,
        h3 = 2,
        h4 = 3,
        h5 = 4,
        h6 = 5,
        strong = 6
    }

    /// <summary>
    /// Names are lowercase, as the sitemap changefreq values are written. Do not rename them, or
    /// ToString output stops matching that format.
    /// </summary>
    public enum SiteMapChangeFrequency
    {
        always = 0,
        hourly = 1,
        daily = 2,
        weekly = 3,
        monthly = 4,
        yearly = 5,
        never = 6
    }

    /// <summary>
    /// 缩略图模式
    /// </summary>
    public enum ThumbMode
    {
        /// <summary>
        /// These modes are identified only by their names and numbers. Keep both stable for
        /// existing callers.
        /// </summary>
        HW = 0,
        W = 1,
        H = 2,
        Cut = 3
    }

    /// <summary>
    /// HttpVerb
    /// </summary>
    public enum HttpVerb
    {
        /// <summary>
        /// Names are uppercase, matching the HTTP method tokens, so ToString yields the verb as
        /// sent.
        /// </summary>
        GET = 0,
        POST = 1,
        HEAD = 2
    }

    /// <summary>
    /// 文件存在时的操作枚举
    /// </summary>
    public enum FileExistsAction
    {
        /// <summary>
        /// 覆盖
        /// </summary>
        Overwrite = 0,
        /// <summary>
        /// 追加
        /// </summary>
        Append = 1,
        /// <summary>
        /// 取消写入
        /// </summary>
        Cancel = 2
    }

    /// <summary>
    /// 中文种类
    /// </summary>
    public enum ChineseType
    {
        /// <summary>
        /// 简体中文
        /// </summary>
        SimplifiedChinese = 0,
        /// <summary>
        /// 繁体中文
        /// </summary>
        TraditionalChinese = 1
    }

    /// <summary>
    /// FusionChart图形统计曲线格式
    /// </summary>
    public enum FusionChartPalette
    {
        /// <summary>
        /// 朱红色
        /// </summary>
        Style1 = 1,
        /// <summary>
        /// 白紫色
        /// </summary>
        Style2 = 2,
        /// <summary>
        /// 嫩黄色
        /// </summary>
        Style3 = 3,
        /// <summary>
        /// 嫩蓝色
        /// </summary>
        Style4 = 4,
        /// <summary>
        /// 嫩绿色
        /// </summary>
        Style5 = 5
    }

    /// <summary>
    /// Fusion图形统计曲线类型
    /// </summary>
    public enum FusionChartType
    {
        #region 单序列
        /// <summary>
        /// 面积图
        /// </summary>
        Area2D = 0,
        /// <summary>
        /// 条形图
        /// </summary>
        Bar2D = 1,
        /// <summary>
        /// 柱状图
        /// </summary>
        Column2D = 2,
        /// <summary>
        /// 3D柱状图
        /// </summary>
        Column3D = 3,
        /// <summary>
        /// 二维圆环图
        /// </summary>
        Doughnut2D = 4,
        /// <summary>
        /// 三维圆环图
        /// </summary>
        Doughnut3D = 5,
        /// <summary>
        /// 曲线图
        /// </summary>
        Line = 6,
        /// <summary>
        /// 二维饼图
        /// </summary>
        Pie2D = 7,
        /// <summary>
        /// 三维饼图
        /// </summary>
        Pie3D = 8,
        #endregion

        #region 多序列
        /// <summary>
        /// 多序列面积图
        /// </summary>
        MSArea = 9,
        /// <summary>
        /// 多序列条形图
        /// </summary>
        MSBar2D = 10,        
        /// <summary>
        /// 3D多序列条形图
        /// </summary>
        MSBar3D = 11,
        /// <summary>
        /// 多序列柱状图
        /// </summary>
        MSColumn2D = 12,
        /// <summary>
        /// 3D多序列柱状图
        /// </summary>
        MSColumn3D = 13,
        /// <summary>
        /// 3D多序列柱状图+折线图双坐标轴
        /// </summary>
        MSColumn3DLineDY = 14,
        /// <summary>
        /// 3D多序列柱状图+折线图单坐标轴
        /// </summary>
        MSColumnLine3D = 15,
        /// <summary>
        /// 多序列联合图（包含柱状与折线图）0、1、2、3
        /// </summary>
        MSCombi2D = 16,
        /// <summary>
        /// 多序列柱状图+折线图双坐标轴
        /// </summary>
        MSCombiDY2D = 17,
        /// <summary>
        /// 多序列曲线图
        /// </summary>
        MSLine = 18,
        /// <summary>
        /// 多序列堆积图
        /// </summary>
        MSStackedColumn2D = 19,
        /// <summary>
        /// 多序列堆积图+折线图双坐标轴
        /// </summary>
        MSStackedColumn2DLineDY = 20,
        /// <summary>
        /// 带滚动条的多序列面积图
        /// </summary>
        ScrollArea2D = 21,
        /// <summary>
        /// 带滚动条的多序列柱状图
        /// </summary>
        ScrollColumn2D = 22,
        /// <summary>
        /// 带滚动条的多序列联合图（包含柱状与折线图）0、1、2、3
        /// </summary>
        ScrollCombi2D = 23,
        /// <summary>
        /// 带滚动条的多序列联合图（包含柱状与折线图双坐标轴）
        /// </summary>
        ScrollCombiDY2D = 24,
        /// <summary>
        /// 带滚动条的多序列曲线图
        /// </summary>
        ScrollLine2D = 25,
        /// <summary>
        /// 带滚动条的多序列堆积图
        /// </summary>
        ScrollStackedColumn2D = 26,
        /// <summary>
        /// 带滚动条的多序列百分比面积图
        /// </summary>
        StackedArea2D = 27,
        /// <summary>
        /// 带滚动条的多序列百分比横道图
        /// </summary>
        StackedBar2D = 28,
        /// <summary>
        /// The values 0 through 32 form one unbroken sequence across both regions. Insert new chart
        /// types only at the end.
        /// </summary>
        StackedBar3D = 29,
        /// <summary>
        /// 多序列百分比柱状图
        /// </summary>
        StackedColumn2D = 30,
        /// <summary>
        /// 3D多序列百分比柱状图
        /// </summary>
        StackedColumn3D = 31,
        /// <summary>
        /// 3D多序列百分比柱状图+折线图双坐标轴
        /// </summary>
        StackedColumn3DLineDY = 32
        #endregion
    }
}

namespace RALDALIN.Client.Infrastructure.DataBase
{
    /// <summary>
    /// Numbers are explicit and have gaps allowed, so new providers can be appended without
    /// shifting existing values.
    /// </summary>
    public enum FactoryDBType
    { 
        SqlServer=0,
        SqlServer2000=1,
        MySql=2,
        FireBird=3,
        Oracle=4,
        Sqlite=5,
        PostgreSQL=6,
        Access=7,
        SyBase=8,
        ODBC=9,
        FoxBase=10,
        /// <summary>
        /// This member sits far outside the 0 to 10 range of the others. Do not treat the enum as a
        /// contiguous index.
        /// </summary>
        FilePath=99999,

        // The programs' own names for the engines above, each with that engine's value.
        SQLServer = SqlServer,
        MSSQL = SqlServer,
        sqlserver = SqlServer,
        SqlServer2012 = SqlServer,
        MYSQL = MySql,
        MySQL = MySql,
        MySqlServer = MySql,
        SQLite = Sqlite,
        SqlLite = Sqlite,
        PostgreSql = PostgreSQL,

        /// <summary>
        /// 未指定：不是任何数据库
        /// </summary>
        Undefined = -1
    }
}

namespace RALDALIN.Client.Infrastructure.Extension
{
    /// <summary>
    /// 移除类型
    /// </summary>
    public enum RemoveType
    {
        /// <summary>
        /// 不移除
        /// </summary>
        None = 0,
        /// <summary>
        /// 移除重复
        /// </summary>
        Duplicate = 1,
        /// <summary>
        /// 移除默认
        /// </summary>
        Default = 2        
    }
}
