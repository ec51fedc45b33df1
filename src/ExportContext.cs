/*
 * Revit calls these hooks while walking the view, and each one forwards to the shared
 * ExportHandler with true as the render-path flag. The handler's doc field is swapped to the
 * linked document at link begin and back at link end, so element ids resolve in the document being
 * walked. The host's extra categories are exported only once the whole walk has ended.
 */
using System.Collections.Generic;
using Autodesk.Revit.DB;

namespace BelroVio
{
    /// <summary>
    /// Receives the render export of the host model and its links, then runs ExportAddition for the
    /// extra categories and flushes all data. Element data is kept on a stack that OnElementBegin
    /// pushes and OnElementEnd pops.
    /// </summary>
    class ExportContext : IExportContext
    {
        private ExportHandler m_exportHandler;
        /// <summary>
        /// Host document saved at link begin and put back at link end.
        /// </summary>
        private Document m_docExporterOld;
        private Stack<RevitElement> m_StackRevitElement;

        public ExportContext(ExportHandler exportHandler)
        {
            m_exportHandler = exportHandler;
            m_StackRevitElement = new Stack<RevitElement>();
        }

        public bool Start()
        {
            return true;
        }

        /// <summary>
        /// The addition pass runs before the flush so its elements are written too. By now doc is
        /// the host again, because OnLinkEnd restores it.
        /// </summary>
        public void Finish()
        {
            ExportAddition exportAddition = new ExportAddition(m_exportHandler.doc, m_exportHandler);
            exportAddition.Export();
            
            // flush all export data.
            DataCenter.components.FlushData();
            DataCenter.geometries.FlushData();
            DataCenter.materials.FlushData();
            DataCenter.texturemap.MoveMaterialTexture(ConfigString.TextureDir);
        }

        public bool IsCanceled()
        {
            return false;
        }

        public RenderNodeAction OnElementBegin(ElementId elementId)
        {
            // Resolved in the current doc, which is the linked document while inside a link.
            Element ele = m_exportHandler.doc.GetElement(elementId);
            RenderNodeAction renderNodeAction = m_exportHandler.OnElementBegin(ele, out var eleData, true);
            m_StackRevitElement.Push(eleData);
            return renderNodeAction;
        }

        public void OnElementEnd(ElementId elementId)
        {
            Element ele = m_exportHandler.doc.GetElement(elementId);
            // Popped before any check, matching the push in OnElementBegin even when the handler
            // rejects the element.
            RevitElement eleData = m_StackRevitElement.Pop();
            if (!m_exportHandler.OnElementEnd(ele, ref eleData, true))
                return;
            if (ExportMonitor.EndElement())
            {
                int id = DataCenter.geometries.Add(eleData);
                DataCenter.components.Add(eleData, id);
            }
        }

        public RenderNodeAction OnInstanceBegin(InstanceNode node)
        {
            // The handler receives the symbol id, name and transform that Revit supplies.
            // OnInstanceEnd builds an equal node from the same InstanceNode.
            EleInstanceNode nd = new EleInstanceNode(node.GetSymbolId(), node.NodeName, node.GetTransform());
            return m_exportHandler.OnInstanceBegin(nd);
        }

        public void OnInstanceEnd(InstanceNode node)
        {
            EleInstanceNode nd = new EleInstanceNode(node.GetSymbolId(), node.NodeName, node.GetTransform());
            RevitElement eleData = m_StackRevitElement.Peek();
            m_exportHandler.OnInstanceEnd(nd, ref eleData);
        }

        public void OnPolymesh(PolymeshTopology polymesh)
        {
            RevitElement eleData = m_StackRevitElement.Peek();
            // Elements of the ignored category are walked with no data, and their meshes dropped.
            if (eleData == null) return;
            m_exportHandler.OnPolymesh(polymesh, ref eleData);
        }

        // 关于Face本文档Polymesh是已知的，故此处跳过Face的处理
        public RenderNodeAction OnFaceBegin(FaceNode node)
        {
            return RenderNodeAction.Proceed;
        }

        public void OnFaceEnd(FaceNode node) { }

        public void OnRPC(RPCNode node) { }

        public void OnMaterial(MaterialNode node)
        {
            RevitElement eleData = m_StackRevitElement.Peek();
            if (eleData == null) return;
            m_exportHandler.OnMaterial(node, ref eleData);
        }

        public RenderNodeAction OnViewBegin(ViewNode node)
        {
            return RenderNodeAction.Proceed;
        }

        public void OnViewEnd(ElementId elementId) { }

        /// <summary>
        /// The link's id, in-link flag and transform stay on ExportMonitor until OnLinkEnd resets
        /// them.
        /// </summary>
        public RenderNodeAction OnLinkBegin(LinkNode node)
        {
            m_docExporterOld = m_exportHandler.doc;

            //to get element's geometry data in link document
            m_exportHandler.doc = node.GetDocument();
            ExportMonitor.UpdateFoundByAPIElementNum(m_exportHandler.doc);
            ExportMonitor.RvtLinkId = node.GetSymbolId().IntegerValue.ToString();
            ExportMonitor.IsInLinkedFile = true;
            ExportMonitor.LinkTransform = node.GetTransform();
            return RenderNodeAction.Proceed;
        }

        public void OnLinkEnd(LinkNode node)
        {
            // AddRevitLink receives the link's path, and the addition pass runs for this link only
            // when it returns true. The host document and link state are restored in either case.
            if (ExportMonitor.AddRevitLink(m_exportHandler.doc.PathName))
            {
                ExportAddition exportAddition = new ExportAddition(m_exportHandler.doc, m_exportHandler);
                exportAddition.Export();
            }
            m_exportHandler.doc = m_docExporterOld;
            ExportMonitor.RvtLinkId = string.Empty;
            ExportMonitor.IsInLinkedFile = false;
            ExportMonitor.LinkTransform = Transform.Identity;
        }

        public void OnLight(LightNode node) { }

        public void OnDaylightPortal(LightNode node) { }
    }
}
