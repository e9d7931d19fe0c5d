/*
 * Name and id of a chosen product category; DisplayName supplies the grid headers, and the pair is
 * stored as JSON.
 */
using System;
using System.ComponentModel;

namespace LormeDor.Back.Plugins.PaymentIntegration
{
    public class FiscalCategory
    {
        [DisplayName("Название")]
        public string Name { get; }

        [DisplayName("Идентификатор")]
        public Guid Id { get; }

        public FiscalCategory(string name, Guid id)
        {
            Name = name;
            Id = id;
        }
    }
}
