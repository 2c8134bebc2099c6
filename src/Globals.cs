/*
 * Holds the add-in object, the application factory and the ribbon collection as process-wide
 * static values. ThisAddIn and Factory can each be assigned only while they are still null; any
 * later assignment throws NotSupportedException. Ribbons builds its collection lazily from the
 * factory on first read. Factory must therefore be set before Ribbons is read, or that read throws
 * NullReferenceException.
 */
namespace PatentDocChecker
{
    using System;
    
    
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Tools.Office.ProgrammingModel.dll", "18.0.0.0")]
    [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Maintainability", "CA1506:AvoidExcessiveClassCoupling", Justification="Generated code.")]
    internal sealed class Globals
    {
        
        private static global::PatentDocChecker.ThisAddIn _ThisAddIn;
        
        private static Microsoft.Office.Tools.Word.ApplicationFactory _factory;
        
        private static global::PatentDocChecker.ThisRibbonCollection _ThisRibbonCollection;
        
        /// <summary>
        /// The private constructor leaves only the static members usable.
        /// </summary>
        private Globals()
        {
        }
        
        internal static global::PatentDocChecker.ThisAddIn ThisAddIn
        {
            get
            {
                return global::PatentDocChecker.Globals._ThisAddIn;
            }
            set
            {
                // Assigning null while the field is still null is accepted and keeps it null, so a
                // real value can still be set afterwards.
                if ((global::PatentDocChecker.Globals._ThisAddIn == null))
                {
                    global::PatentDocChecker.Globals._ThisAddIn = value;
                    return;
                }
                throw new System.NotSupportedException();
            }
        }
        
        internal static Microsoft.Office.Tools.Word.ApplicationFactory Factory
        {
            get
            {
                return global::PatentDocChecker.Globals._factory;
            }
            set
            {
                if ((global::PatentDocChecker.Globals._factory == null))
                {
                    global::PatentDocChecker.Globals._factory = value;
                    return;
                }
                throw new System.NotSupportedException();
            }
        }
        
        internal static global::PatentDocChecker.ThisRibbonCollection Ribbons
        {
            get
            {
                if ((global::PatentDocChecker.Globals._ThisRibbonCollection == null))
                {
                    // Built only on the first read and cached in the field for every later read.
                    global::PatentDocChecker.Globals._ThisRibbonCollection = new global::PatentDocChecker.ThisRibbonCollection(global::PatentDocChecker.Globals._factory.GetRibbonFactory());
                }
                return global::PatentDocChecker.Globals._ThisRibbonCollection;
            }
        }
    }
    
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Tools.Office.ProgrammingModel.dll", "18.0.0.0")]
    internal sealed class ThisRibbonCollection : Microsoft.Office.Tools.Ribbon.RibbonCollectionBase
    {
        
        /// <summary>
        /// Only passes the ribbon factory on to the base collection.
        /// </summary>
        internal ThisRibbonCollection(Microsoft.Office.Tools.Ribbon.RibbonFactory factory) : 
                base(factory)
        {
        }
    }
}
