/*
 * Builds a row of page-number buttons around the current page, with previous/next arrows, and
 * reports all clicks through one callback. Each CreatePagination call destroys the buttons from
 * the previous call, creates up to eleven new ones and rewires the arrows.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Obletro.UI
{
    public class Pagination : MonoBehaviour
    {
        private const int maxPageButtons = 10;
        [Header("Pagination")] [SerializeField]
        private PageNumber pageNumberPrefab;

        [SerializeField] private PageNumber nextPage;

        [SerializeField] private PageNumber prevPage;
        private readonly List<PageNumber> createdPageNumbers = new();

        public void CreatePagination(int currentPage, int endPage, Action<int> clicked)
        {
            foreach (PageNumber page in createdPageNumbers)
            {
                Destroy(page.gameObject);
            }

            createdPageNumbers.Clear();

            // Five pages either side of the current one. Current 3 with end 20 gives pages 1 to 8;
            // current 12 gives 7 to 17.
            var startPage = Mathf.Max(1, currentPage - 5);
            // The next arrow's lambda captures this clamped value, not the caller's endPage.
            endPage = Mathf.Min(endPage, currentPage + 5);

            for (var i = startPage; i <= endPage; i++)
            {
                PageNumber createPageNumber = Instantiate(pageNumberPrefab, transform);
                createPageNumber.Setup(i, currentPage == i, clicked);
                createdPageNumbers.Add(createPageNumber);
            }

            // Moves the arrows to the first and last positions among their siblings, so the new
            // buttons sit between them.
            prevPage.transform.SetAsFirstSibling();
            nextPage.transform.SetAsLastSibling();

            // The lambdas capture and change currentPage, so repeated arrow clicks keep stepping
            // from the last value until the next rebuild. On page 1, previous stays on 1.
            prevPage.SetupAction(_ =>
            {
                currentPage = Mathf.Max(1, currentPage - 1);
                clicked(currentPage);
            });
            nextPage.SetupAction(_ =>
            {
                currentPage = Mathf.Min(endPage, currentPage + 1);
                clicked(currentPage);
            });
        }
    }
}
