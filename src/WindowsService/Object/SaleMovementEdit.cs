/*
 * Manager fills every field but Id from one automation fueling. CompanyEntityId also becomes the
 * CurrentCompanyId header, and the same type receives the deserialized reply.
 */
using System;

namespace SoldaRio.WindowsService.Object
{
    /// <summary>
    /// Sale body posted to the salemovement endpoint.
    /// </summary>
    public class SaleMovementEdit
    {
        /// <summary>
        /// Left at 0 when built from a fueling.
        /// </summary>
        public System.Int32 Id { get; set; }
        public System.DateTime MovementDate { get; set; }
        public System.Decimal Quantity { get; set; }
        public System.Decimal UnitaryValue { get; set; }
        public System.Decimal TotalValue { get; set; }
        public System.String InitialTerminant { get; set; }
        public System.String NozzleCodeAutomation { get; set; }
        public System.String IdentifidId { get; set; }
        public System.Guid CompanyEntityId { get; set; }
    }
}
