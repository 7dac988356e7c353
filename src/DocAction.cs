/*
 * Base for actions that edit the drawing of the project's active measurements module. Subclasses
 * override Execute, which returns false here, and use FigToLayer to move a figure onto a layer and
 * make it follow that layer's colour and line weight.
 */
using exnLib;
using VectorDraw.Professional.vdPrimaries;
using VectorDraw.Professional.vdFigures;
using VectorDraw.Professional.vdObjects;
using HostServices;
using ILVSLib;

namespace cyreLor
{
    /// <summary>
    /// DocAction class
    /// </summary>
    public class DocAction
    {
        protected IProjectDomainExt m_Proj;
  
        protected vdDocument vdDoc { get { return (m_Proj.ProjUI.ActiveModule as IProjectModuleMsrmnts2dUI).CurDoc; } }

        public DocAction(IProjectDomainExt proj)
        {
            m_Proj = proj;
        }

        public virtual bool Execute()
        {
            return false;
        }

        protected void FigToLayer(vdFigure fig, vdLayer lr)
        {
            fig.Layer = lr;
            // The pen colour follows the layer, and a hatch fill copies that pen colour, so the
            // fill follows the layer too.
            fig.PenColor.ByLayer = true;
            if (fig is IvdHatchFigure)
            {
                if ((fig as IvdHatchFigure).HatchProperties != null)
                    (fig as IvdHatchFigure).HatchProperties.FillColor.CopyFrom(fig.PenColor);
            }
            fig.LineWeight = lr.LineWeight;
            fig.UpdateEx();

            AlcMultilineAction.DoExpand(m_Proj, null, fig);
        }
    }
}
