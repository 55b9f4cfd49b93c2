/*
 * Paged car picker. init clones the hidden template button pageSize times into the grid and wires
 * prev and next to step one page and refresh. It also reloads the car array whenever selectedWorld
 * changes. refresh clamps the page, toggles the arrows and fills or hides each slot. A slot click
 * pushes cars[startIndex + slot] on carClick.
 */
namespace Assets.Code.Screens
{
    using System.Collections.Generic;
    using Models;
    using com.tinylabproductions.TLPLib.Components;
    using com.tinylabproductions.TLPLib.Functional;
    using com.tinylabproductions.TLPLib.Reactive;
    using com.tinylabproductions.TLPLib.Unity;
    using UnityEngine;

    public class CarSelectScreen : Screen {

        [SerializeField] private GameObject grid = null;
        [SerializeField] private CarButton button = null;
        [SerializeField] private UIClickForwarder nextButton = null, prevButton = null;
        [SerializeField] private int pageSize = 4;

        private List<CarButton> buttons = new List<CarButton>();
	    private int page;

        private readonly Subject<CarSprites> _carClick = new Subject<CarSprites>();
	    public Observable<CarSprites> carClick => _carClick;
        private CarSprites[] cars;
        private int itemCount => cars.Length;
	    private int startIndex => page * pageSize;
	    /// <summary>
	    /// Ceiling division: 9 cars with pageSize 4 gives 8/4+1 = 3 pages, and 0 cars gives -1/4+1
	    /// = 1 because integer division truncates toward zero.
	    /// </summary>
	    private int pageCount => (itemCount - 1) / pageSize + 1;

	    protected override void init() {
            button.gameObject.SetActive(false);
            for (var i = 0; i < pageSize; i++) {
	            var btn = Instantiate(button);
	            btn.init(grid.transform);
	            // Copies the loop variable so each closure keeps its own slot index.
	            var number = i;
	            btn.onClick.subscribe(_ => buttonClicked(number));
	            buttons.Add(btn);
	        }

	        prevButton.onClick.subscribe(_ => {
	            Main.buttonEvent("Car prev button");
	            page--;
	            refresh();
	        });
            nextButton.onClick.subscribe(_ => {
	            Main.buttonEvent("Car next button");
                page++;
                refresh();
            });

	        selectedWorld.subscribe(w => {
                cars = w.binding.cars;
                refresh();
            });
	    }

        private void buttonClicked(int number) { _carClick.push(cars[startIndex + number]); }

	    private void refresh() {
            // Also pulls the page back into range after switching to a world with fewer cars.
            page = Mathf.Clamp(page, 0, pageCount - 1);
	        prevButton.gameObject.SetActive(page > 0);
            nextButton.gameObject.SetActive(page < pageCount - 1);
            for (var i = 0; i < buttons.Count; i++) {
                var index = startIndex + i;
                var hasCar = index < itemCount;
                buttons[i].gameObject.SetActive(hasCar);
                if (hasCar) {
                    buttons[i].setCar(cars[index]);
                }
            }
        }
    }
}
