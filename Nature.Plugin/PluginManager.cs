/*
 * Reads the "Plugin" app setting as a type name and lazily creates one shared IExamPlugin from it,
 * while GetPluginName returns the raw setting. When the setting is missing or creation fails, null
 * is returned and later calls try again.
 */
using System;
using System.Configuration;

namespace Nature.Plugin
{
    /// <summary>
    /// 外挂实例管理
    /// </summary>
    public class PluginManager
    {
        private static IExamPlugin _instance;
        /// <summary>
        /// 获取外挂实例名称
        /// </summary>
        /// <returns></returns>
        public static String GetPluginName()
        {
            return ConfigurationManager.AppSettings["Plugin"];

        }
        
        /// <summary>
        /// 获取外挂实例
        /// </summary>
        /// <returns></returns>
        public static IExamPlugin GetInstance()
        {

            if (_instance == null)
            {
                try
                {
                    string pluginText = ConfigurationManager.AppSettings["Plugin"];
                    if (pluginText != null)
                    {
                        // Type.GetType resolves only assembly-qualified names or types in the
                        // calling assembly or mscorlib; an unresolved name gives null,
                        // CreateInstance then throws, and the empty catch leaves _instance null.
                        Type type = Type.GetType(pluginText);
                        _instance = (IExamPlugin)Activator.CreateInstance(type);
                    }
                    else
                    {
                        _instance = null;
                    }

                }
                catch (Exception)
                {
                }
            }
            return _instance;
        }
    }
}
