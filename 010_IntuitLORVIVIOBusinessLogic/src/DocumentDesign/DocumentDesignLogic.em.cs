using System.Collections.Generic;
using Intuit.LORVIVIO.BusinessLogic.Model;
using Intuit.LORVIVIO.BusinessLogic.PetaPoco;

namespace Intuit.LORVIVIO.BusinessLogic.DocumentDesign
{
    
    /// <summary>
    /// Contract for custom document templates: it lists them, updates their text and image, and
    /// applies compliance.
    /// </summary>
    public interface IDocumentDesignLogic
    {
        /// <summary>
        /// SetDBConnection
        /// </summary>
        /// <param name="db"></param>
        void SetDBConnection(Database db);

        /// <summary>
        /// updateCustomTemplate
        /// </summary>
        /// <param name="designText"></param>
        /// <param name="designFileName"></param>
        /// <param name="imagename"></param>
        /// <returns></returns>
        int updateCustomTemplate(string designText, string designFileName,string imagename);
        /// <summary>
        /// GetAllCustomDesignFileName
        /// </summary>
        /// <returns></returns>
        List<DocumentDesigns> GetAllCustomDesignFileName();

        /// <summary>
        /// ApplyCompliance
        /// </summary>
        void ApplyCompliance();
    }
}
