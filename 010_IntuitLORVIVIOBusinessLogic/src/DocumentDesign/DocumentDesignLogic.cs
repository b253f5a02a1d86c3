/*
 * Reads and rewrites the custom document designs stored in QBPOS.DocumentDesigns. ApplyCompliance
 * drives the flow: it loads the rows with Type '1' through GetAllCustomDesignFileName and passes
 * each design's image name and text to MiscUtils.ApplyCompliance. Any non-empty result is written
 * back with updateCustomTemplate. Database errors in the read and in the update are logged and not
 * rethrown, so a failure shows up as an empty list or a result of 0.
 */
using Intuit.LORVIVIO.BusinessLogic.Model;
using Intuit.LORVIVIO.BusinessLogic.PetaPoco;
using Intuit.LORVIVIO.Common;
using ZenvoVel.Logging;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Intuit.LORVIVIO.BusinessLogic.DocumentDesign
{
    public class DocumentDesignLogic : IDocumentDesignLogic
    {
        #region Private
        private const string DocumentDesignXML = "select DesignText from DocumentDesigns {0}";
        private const string GetAllDesignFileName = "select * from QBPOS.DocumentDesigns {0}";
        private const string countRows = "select count(*) from QBPOS.DocumentDesigns {0}";
        private Database _db;
        private Logger _logger;
        #endregion

        #region Public Methods

        public DocumentDesignLogic(Database db)
        {
            _db = db;
            _logger = new Logger(GetType());
        }

        public void SetDBConnection(Database db)
        {
            _db = db;
        }

        public List<DocumentDesigns> GetAllCustomDesignFileName()
        {
            SqlWhereClause whereClause = new SqlWhereClause();
            // Type is compared with the character '1', and only those rows are handled here;
            // updateCustomTemplate likewise matches type=1.
            whereClause.AddWhereField<char>("Type", "=", '1');
            string docDesignQuery = string.Format(GetAllDesignFileName, whereClause);
            List<DocumentDesigns> documentDesignList = new List<DocumentDesigns>();
            try
            {
                documentDesignList = _db.Query<DocumentDesigns>(docDesignQuery).ToList();
            }
            catch (Exception ex)
            {
                _logger.Debug("*****Something went wrong in GetAllCustomDesignFileName method****");
                _logger.Error("*****Wxception message****" + ex.StackTrace);
            }

            // Returns an empty list, not null, when the query fails, so ApplyCompliance loops zero
            // times.
            return documentDesignList;

        }

        public int updateCustomTemplate(string designText, string designFileName, string imagename)
        {
            int result = 0;
            try
            {
                SqlWhereClause whereClause = new SqlWhereClause(); 
                // Null arguments become empty strings. The row is matched on file name, image name
                // and type together. The return value is the number of rows PetaPoco reports as
                // changed, or 0 when nothing matched or the update threw.
                result = _db.Execute("update QBPOS.DocumentDesigns set DesignText=? where DesignFileName=? and ImageName=? and type=1", designText ?? string.Empty, designFileName ?? string.Empty, imagename ?? string.Empty);
            }
            catch (Exception ex)
            {

                _logger.Error("*****Something went wrong in updateCustomTemplate method****");
                _logger.Error("*****Wxception message****" + ex.StackTrace);
            }
            return result;

        }

        public void ApplyCompliance()
        {
            List<DocumentDesigns> docDesignList = GetAllCustomDesignFileName();
            string XMLchanges ;

            foreach(DocumentDesigns document in docDesignList)
            {
                // Reset for every document so that a result left over from the previous design
                // cannot be written into this one when MiscUtils.ApplyCompliance leaves it
                // untouched.
                XMLchanges = string.Empty;
                if (MiscUtils.ApplyCompliance(document.ImageName, document.DesignText, ref XMLchanges))
                {
                    _logger.Debug("**** Generated compliance xmlchangs : " + XMLchanges);
                    // An empty result means there is nothing to change, so no update is issued.
                    if (XMLchanges != "")
                    {
                        updateCustomTemplate(XMLchanges, document.DesignFileName, document.ImageName);
                    }
                }
                else
                {
                    _logger.Debug("*****Something went wrong in Apply Compliance method****");
                }


            }
        }
        #endregion Public Methods
    }
}
