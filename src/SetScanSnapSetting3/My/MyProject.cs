/*
 * Provides lazily created, per-thread default instances of the application object, computer, user,
 * form collection and web-service collection. MyApplication.Main runs the application, whose
 * OnCreateMainForm reads Forms.FormMain, and the form's load handler reads Application for its
 * install folder. Every property getter goes through ThreadSafeObjectProvider, which keeps one
 * instance per thread and type. MyForms also recreates a form once it has been disposed, and
 * refuses to build a form while the same thread is already building one of that type.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Diagnostics;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Microsoft.VisualBasic;
using Microsoft.VisualBasic.CompilerServices;

namespace SetScanSnapSetting3.My
{
    [HideModuleName]
    [StandardModule]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("MyTemplate", "10.0.0.0")]
    internal sealed class MyProject
    {
        /// <summary>
        /// Each provider is for a different type, and the provider's thread-static field exists
        /// once per closed generic type, so these five never share storage; a second provider of
        /// the same type would share the first one's instance.
        /// </summary>
        private static readonly ThreadSafeObjectProvider<MyComputer> m_ComputerObjectProvider = new ThreadSafeObjectProvider<MyComputer>();
        private static readonly ThreadSafeObjectProvider<MyApplication> m_AppObjectProvider = new ThreadSafeObjectProvider<MyApplication>();
        private static readonly ThreadSafeObjectProvider<Microsoft.VisualBasic.ApplicationServices.User> m_UserObjectProvider = new ThreadSafeObjectProvider<Microsoft.VisualBasic.ApplicationServices.User>();
        private static ThreadSafeObjectProvider<MyForms> m_MyFormsObjectProvider = new ThreadSafeObjectProvider<MyForms>();
        private static readonly ThreadSafeObjectProvider<MyWebServices> m_MyWebServicesObjectProvider = new ThreadSafeObjectProvider<MyWebServices>();

        [HelpKeyword("My.Computer")]
        internal static MyComputer Computer
        {
            [DebuggerHidden]
            get
            {
                return m_ComputerObjectProvider.GetInstance;
            }
        }

        [HelpKeyword("My.Application")]
        internal static MyApplication Application
        {
            [DebuggerHidden]
            get
            {
                // Because the provider is per thread, calling this from a thread other than the
                // one running the form yields a separate, new MyApplication.
                return m_AppObjectProvider.GetInstance;
            }
        }

        [HelpKeyword("My.User")]
        internal static Microsoft.VisualBasic.ApplicationServices.User User
        {
            [DebuggerHidden]
            get
            {
                return m_UserObjectProvider.GetInstance;
            }
        }

        [HelpKeyword("My.Forms")]
        internal static MyForms Forms
        {
            [DebuggerHidden]
            get
            {
                return m_MyFormsObjectProvider.GetInstance;
            }
        }

        [HelpKeyword("My.WebServices")]
        internal static MyWebServices WebServices
        {
            [DebuggerHidden]
            get
            {
                return m_MyWebServicesObjectProvider.GetInstance;
            }
        }

        [MyGroupCollection("System.Windows.Forms.Form", "Create__Instance__", "Dispose__Instance__", "My.MyProject.Forms")]
        [EditorBrowsable(EditorBrowsableState.Never)]
        internal sealed class MyForms
        {
            public FormMain m_FormMain;

            /// <summary>
            /// Types whose construction is in progress on the current thread; it starts as null on
            /// each thread and is created on the first form build.
            /// </summary>
            [ThreadStatic]
            private static Hashtable m_FormBeingCreated;

            public FormMain FormMain
            {
                get
                {
                    // Storing the result back means the first read creates the form and later
                    // reads reuse it; once the form is disposed, the next read builds a fresh one.
                    m_FormMain = Create__Instance__<FormMain>(m_FormMain);
                    return m_FormMain;
                }
                set
                {
                    // Setting the current reference, including null when none exists, does
                    // nothing; any other non-null value throws; null disposes the form and clears
                    // the field.
                    if ((object)value == (object)m_FormMain)
                    {
                        return;
                    }
                    if (value != null)
                    {
                        throw new ArgumentException("Property can only be set to Nothing");
                    }
                    this.Dispose__Instance__<FormMain>(ref m_FormMain);
                }
            }

            [DebuggerHidden]
            private static T Create__Instance__<T>(T Instance) where T : Form, new()
            {
                if (Instance != null && !Instance.IsDisposed)
                {
                    return Instance;
                }
                // If the form's constructor reads this property again, its type is already in the
                // table and the call throws instead of recursing without end.
                if (m_FormBeingCreated != null)
                {
                    if (m_FormBeingCreated.ContainsKey(typeof(T)))
                    {
                        throw new InvalidOperationException(Utils.GetResourceString("WinForms_RecursiveFormCreate", new string[0]));
                    }
                }
                else
                {
                    m_FormBeingCreated = new Hashtable();
                }
                // Registered before construction and removed in finally, so a constructor that
                // throws does not block later attempts.
                m_FormBeingCreated.Add(typeof(T), null);
                try
                {
                    return Activator.CreateInstance<T>();
                }
                catch (TargetInvocationException ex) when (RecordProjectError(ex) && ex.InnerException != null)
                {
                    string message = Utils.GetResourceString("WinForms_SeeInnerException", new string[] { ex.InnerException.Message });
                    // Rethrows with the constructor's own exception as the inner exception and its
                    // message placed in resource-formatted text.
                    throw new InvalidOperationException(message, ex.InnerException);
                }
                finally
                {
                    m_FormBeingCreated.Remove(typeof(T));
                }
            }

            private static bool RecordProjectError(Exception exception)
            {
                ProjectData.SetProjectError(exception);
                return true;
            }

            [DebuggerHidden]
            private void Dispose__Instance__<T>(ref T instance) where T : Form
            {
                // Disposes first, then clears the caller's field through ref, so the next read of
                // FormMain finds null and builds a new form.
                instance.Dispose();
                instance = default(T);
            }

            [EditorBrowsable(EditorBrowsableState.Never)]
            [DebuggerHidden]
            public MyForms()
            {
            }

            [EditorBrowsable(EditorBrowsableState.Never)]
            public override bool Equals(object o)
            {
                return base.Equals(RuntimeHelpers.GetObjectValue(o));
            }

            [EditorBrowsable(EditorBrowsableState.Never)]
            public override int GetHashCode()
            {
                return base.GetHashCode();
            }

            /// <summary>
            /// Hides Object.GetType with new, so it applies only when called through a
            /// MyForms-typed reference.
            /// </summary>
            [EditorBrowsable(EditorBrowsableState.Never)]
            internal new Type GetType()
            {
                return typeof(MyForms);
            }

            [EditorBrowsable(EditorBrowsableState.Never)]
            public override string ToString()
            {
                return base.ToString();
            }
        }

        [EditorBrowsable(EditorBrowsableState.Never)]
        [MyGroupCollection("System.Web.Services.Protocols.SoapHttpClientProtocol", "Create__Instance__", "Dispose__Instance__", "")]
        internal sealed class MyWebServices
        {
            [DebuggerHidden]
            [EditorBrowsable(EditorBrowsableState.Never)]
            public override bool Equals(object o)
            {
                return base.Equals(RuntimeHelpers.GetObjectValue(o));
            }

            [EditorBrowsable(EditorBrowsableState.Never)]
            [DebuggerHidden]
            public override int GetHashCode()
            {
                return base.GetHashCode();
            }

            [EditorBrowsable(EditorBrowsableState.Never)]
            [DebuggerHidden]
            internal new Type GetType()
            {
                return typeof(MyWebServices);
            }

            [DebuggerHidden]
            [EditorBrowsable(EditorBrowsableState.Never)]
            public override string ToString()
            {
                return base.ToString();
            }

            [DebuggerHidden]
            private static T Create__Instance__<T>(T instance) where T : new()
            {
                // Only null triggers creation; unlike MyForms there is no disposed check or
                // recursion guard.
                if (instance == null)
                {
                    return Activator.CreateInstance<T>();
                }
                return instance;
            }

            [DebuggerHidden]
            private void Dispose__Instance__<T>(ref T instance)
            {
                // Only drops the reference; the instance itself is not disposed.
                instance = default(T);
            }

            [EditorBrowsable(EditorBrowsableState.Never)]
            [DebuggerHidden]
            public MyWebServices()
            {
            }
        }

        [ComVisible(false)]
        [EditorBrowsable(EditorBrowsableState.Never)]
        internal sealed class ThreadSafeObjectProvider<T> where T : new()
        {
            /// <summary>
            /// One slot per thread for each closed type T; it reads as null on any thread that has
            /// not yet asked for an instance.
            /// </summary>
            [ThreadStatic]
            private static T m_ThreadStaticValue;

            internal T GetInstance
            {
                [DebuggerHidden]
                get
                {
                    // No lock is needed since no other thread can see this slot; with the class
                    // types used here, null means not yet created on this thread.
                    if (m_ThreadStaticValue == null)
                    {
                        m_ThreadStaticValue = Activator.CreateInstance<T>();
                    }
                    return m_ThreadStaticValue;
                }
            }

            [EditorBrowsable(EditorBrowsableState.Never)]
            [DebuggerHidden]
            public ThreadSafeObjectProvider()
            {
            }
        }
    }
}
