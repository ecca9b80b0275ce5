using System;
using System.Reflection;

namespace Core
{
    /// <summary>
    /// 调用类成员
    /// </summary>
    public class CallUpMember
    {
        ///<summary> 
        ///调用类方法 
        /// <param name="ProjectName">项目命名空间</param>
        /// <param name="ClassName">类名</param>
        /// <param name="MethodName">方法名</param>
        /// <param name="args">参数值</param>
        /// <returns>执行后的值</returns> 
        ///</summary>
        public Object CallUpMethodAndReturnValue(String ProjectName, String ClassName, String MethodName,object[] args=null)
        {
            //获取调用方的程序集
            Assembly asm = Assembly.GetCallingAssembly();
            // GetType returns null rather than throwing when the name is not found, so a wrong
            // namespace or class name surfaces as a NullReferenceException on the next call; the
            // full name is namespace plus "." plus class, e.g. "App" and "Tool" give "App.Tool".
            Type type = asm.GetType(ProjectName + "." + ClassName);//获取类型
            //创建类型的实例对象，如果不需要默认构造函数可以调用CreateInstance重载函数
            Object obj = type.InvokeMember(null, BindingFlags.CreateInstance, null, null, null);
            //调用类的方法
            Object retVal = type.InvokeMember(MethodName,
                BindingFlags.InvokeMethod, null, obj, args);
            // The instance built above is used for this one call and never returned, so any state
            // the method leaves on it is lost.
            return (retVal);
        }

        ///<summary> 
        ///调用类方法
        /// <param name="instance">类的实例</param>
        /// <param name="MethodName">方法名</param>
        /// <param name="args">参数值</param>
        /// <returns>执行后的值</returns> 
        ///</summary>
        public Object CallUpMethodAndReturnValue(Object instance, String MethodName, object[] args = null)
        {
            // A null instance throws here; the method is looked up on the runtime type, so
            // overrides in a subclass are the ones called.
            Type type = instance.GetType();//获取类型
            //调用类的方法
            Object retVal = type.InvokeMember(MethodName,
                BindingFlags.InvokeMethod, null, instance, args);
            return (retVal);
        }

        ///<summary> 
        ///调用类方法 
        /// <param name="ProjectName">项目命名空间</param>
        /// <param name="ClassName">类名</param>
        /// <param name="MethodName">方法名</param>
        /// <param name="asm">被调用的程序集</param>
        /// <param name="args">参数值</param>
        /// <returns>执行后的值</returns> 
        ///</summary>
        public Object CallUpMethodAndReturnValue(String ProjectName, String ClassName, String MethodName, Assembly asm, object[] args = null)
        {
            // Unlike the overload above, the type is searched only in the given assembly, not the
            // caller's.
            Type type = asm.GetType(ProjectName + "." + ClassName);//获取类型
            //创建类型的实例对象，如果不需要默认构造函数可以调用CreateInstance重载函数
            Object obj = type.InvokeMember(null, BindingFlags.CreateInstance, null, null, null);
            //调用类的方法
            Object retVal = type.InvokeMember(MethodName,
                BindingFlags.InvokeMethod, null, obj, args);
            return (retVal);
        }
    }
}
